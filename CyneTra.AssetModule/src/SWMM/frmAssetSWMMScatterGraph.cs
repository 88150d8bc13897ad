/*
 * Shows one sewer asset's simulation output as a point chart, plotting one output parameter (X)
 * against another (Y) for the active scenario, with one more point series for each checked
 * scenario in the tree. Init loads the asset's per-step output rows, the system rows and the time
 * info, then fills the X combo and the scenario tree. The combo and tree handlers then call
 * RefreshChart, which rebuilds every series from the current selections. Throughout the form, a
 * tree node whose ForeColor is SystemColors.GrayText marks the current scenario: that node is
 * locked checked and is skipped wherever scenarios are listed. The graph state is captured into
 * GraphInfo for workspace persistence and saved graphs, and Init(GraphInfo) rebuilds it; asset
 * picking on the map goes through the shared selection coordinator, and the two report buttons
 * tabulate the same output rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Wizard;
using DevExpress.XtraReports.Parameters;
using CyneTra.AssetModule.Report;
using CyneTra.Core;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Utils;
using DevExpress.XtraCharts.Native;
using CyneTra.Application;
using Point = System.Drawing.Point;

namespace CyneTra.AssetModule.SWMM
{
    public partial class frmAssetSWMMScatterGraph : Form, IGraphWorkspaceDocument, IGraphWorkspacePersistable
    {
        /// <summary>
        /// Model element passed to the last Init; it is only accepted when it implements IAsset.
        /// </summary>
        private object m_pAsset;
        /// <summary>
        /// Asset id of the graphed element; used in titles, captions, series names and per-scenario
        /// output reads.
        /// </summary>
        private string m_sID;
        private string m_sDescription;
        /// <summary>
        /// Set from ModelWrapper.GetAssetType in Init; used for unit labels, GraphInfo and the
        /// per-type remembered X parameter.
        /// </summary>
        private SewerAssetType m_nAssetType;

        /// <summary>
        /// Output for the active scenario, with one dictionary per time step mapping parameter name
        /// to value. The keys of the first row define the parameter list for both combos and the
        /// all-parameter report.
        /// </summary>
        private List<Dictionary<string, float>> m_pOutput;


        /// <summary>
        /// Replaced in Init from the model; used only to build axis and report unit labels.
        /// </summary>
        private SWMMFlowUnit m_nFlowUnit = SWMMFlowUnit.Cfs;
        /// <summary>
        /// Restored once in Init, or again when a GraphInfo brings its own options; otherwise kept
        /// across later Init calls.
        /// </summary>
        private GraphOptionInfo? m_pGraphOptions;

        /// <summary>
        /// Copied from the graph options in Init and GraphOptions.
        /// </summary>
        private TimeLabelOption m_nTimeLabelOption = TimeLabelOption.Hrs24;
        /// <summary>
        /// In the reports it is added to day fractions and passed to GetSWMMTime, so it is handled
        /// in days.
        /// </summary>
        private double m_nStartTime = 0;
        
        /// <summary>
        /// In seconds: the reports divide it by 86400 to get the step as a fraction of a day.
        /// </summary>
        private long m_nTimeStep = 3600;
        /// <summary>
        /// System-wide rows for the active scenario, indexed like m_pOutput; null when Init found
        /// no asset output.
        /// </summary>
        private List<Dictionary<string, float>>? m_pSystemOutput;
        /// <summary>
        /// When true, GetDatapoints plots the magnitude of both X and Y.
        /// </summary>
        private bool m_bAbsoluteValue = false;

        /// <summary>
        /// Conduit maximum depth and flow passed to the output readers; both stay 0 for assets that
        /// are not conduits.
        /// </summary>
        private double m_rLinkMaxDepth = 0;
        private double m_rLinkMaxQ = 0;

        /// <summary>
        /// True while Init runs; lstAssets_ItemCheck does nothing while it is set.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// Makes ApplyCloseState run once, even though FormClosing and the workspace closing
        /// callback can both reach it.
        /// </summary>
        private bool m_bCloseStateApplied;

        System.Windows.Forms.Form IGraphWorkspaceDocument.WorkspaceForm => this;

        /// <summary>
        /// Example: CONDUIT asset "C1" with X "A" and an empty Y gives "CONDUIT - C1 — A"; with Y
        /// "B" it gives "CONDUIT - C1 — A vs B".
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabCaption
        {
            get
            {
                string assetCaption = string.IsNullOrWhiteSpace(m_sID) ? "Sewer Scatter" : m_nAssetType.ToString() + " - " + m_sID;
                // Blank combo texts are dropped before joining, so " vs " appears only when both
                // axes are chosen.
                string parameterCaption = string.Join(" vs ", new[] { cmbParameter.Text, cmbCompareParameter.Text }
                    .Where(value => !string.IsNullOrWhiteSpace(value)));
                return string.IsNullOrWhiteSpace(parameterCaption) ? assetCaption : assetCaption + " — " + parameterCaption;
            }
        }

        string IGraphWorkspaceDocument.WorkspaceTabTooltip =>
            "Scatter - " + ((IGraphWorkspaceDocument)this).WorkspaceTabCaption;

        /// <summary>
        /// Raised after Init, combo changes, scenario checks, asset reselection and workspace
        /// refresh, so that listeners can re-read the caption and tooltip.
        /// </summary>
        public event EventHandler? WorkspacePresentationChanged;

        /// <summary>
        /// Hides or shows the left panel and the main toolbar; the chart is docked Fill, so it
        /// takes the freed space.
        /// </summary>
        void IGraphWorkspaceDocument.SetWorkspaceControlsVisible(bool visible)
        {
            panel1.Visible = visible;
            toolStrip2.Visible = visible;
            // Forces an immediate layout so the chart resizes at once instead of on the next
            // layout pass.
            PerformLayout();
        }

        void IGraphWorkspaceDocument.OnWorkspaceActivated() => Focus();

        /// <summary>
        /// Reloads the same asset's output while keeping the user's X, Y and scenario choices. Init
        /// clears the combos and rebuilds the tree, so the choices are read beforehand and put back
        /// afterwards. The work is synchronous, and an already completed task is returned.
        /// </summary>
        Task IGraphWorkspaceDocument.RefreshWorkspaceDataAsync()
        {
            string parameter = cmbParameter.Text;
            string compareParameter = cmbCompareParameter.Text;

            // Scenario names are matched case-insensitively; the grayed current node is left out
            // because Init checks it again by itself.
            var checkedScenarios = treeScenario.Nodes.Count < 1
                ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                : new HashSet<string>(
                    GetAllNodes(treeScenario.Nodes[0])
                        .Where(node => node.Checked && node.ForeColor != SystemColors.GrayText)
                        .Select(node => node.Name),
                    StringComparer.OrdinalIgnoreCase);

            // Throws when the model is missing or the asset id no longer resolves, so the caller
            // sees the failure rather than a silent empty graph.
            object asset = ModelService.GetInstance().SWMMModelInfo?.GetModelElmInfo(m_nAssetType, m_sID, 0, true)
                ?? throw new InvalidOperationException("Asset '" + m_sID + "' is unavailable in the current scenario.");
            // If Init returns false, the earlier selections are not put back and no presentation
            // change is raised.
            if (Init(asset))
            {
                WinControl.SelectComboItem(cmbParameter, parameter, "");
                WinControl.SelectComboItem(cmbCompareParameter, compareParameter, "");
                if (treeScenario.Nodes.Count > 0)
                {
                    foreach (TreeNode node in GetAllNodes(treeScenario.Nodes[0]))
                    {
                        // Setting Checked raises AfterCheck, so each restored node already
                        // triggers a chart refresh before the final one.
                        if (node.ForeColor != SystemColors.GrayText &&
                            checkedScenarios.Contains(node.Name))
                        {
                            node.Checked = true;
                        }
                    }
                }

                RefreshChart();
                NotifyWorkspacePresentationChanged();
            }

            // Nothing is awaited, so the task is already complete when returned.
            return Task.CompletedTask;
        }

        void IGraphWorkspaceDocument.OnWorkspaceClosing() => ApplyCloseState();

        /// <summary>
        /// Snapshot used by the workspace to persist this graph. Unlike btnSave_Click it does not
        /// include the chart designer layout, and it leaves out the grayed current scenario and
        /// nodes with blank names.
        /// </summary>
        public GraphInfo CaptureWorkspaceGraphInfo()
        {
            return new GraphInfo
            {
                GraphType = GraphType.SewerScatter,
                AssetType = (int)m_nAssetType,
                AssetId = m_sID,
                Parameter = cmbParameter.Text,
                CompareParameter = cmbCompareParameter.Text,
                Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions),
                Scenarios = treeScenario.Nodes.Count < 1
                    ? new List<string>()
                    : GetAllNodes(treeScenario.Nodes[0])
                        .Where(node => node.Checked && node.ForeColor != SystemColors.GrayText &&
                            !string.IsNullOrWhiteSpace(node.Name))
                        .Select(node => node.Name)
                        .ToList()
            };
        }

        private void NotifyWorkspacePresentationChanged()
        {
            WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Lists the active scenario (or "Base" when none is set) followed by the checked tree
        /// nodes. The grayed current node is not filtered out, so Distinct removes it
        /// case-insensitively: with active "S1" and checked nodes "S1" and "S2" the result is "S1,
        /// S2".
        /// </summary>
        private string GetWorkspaceScenarioCaption()
        {
            var values = new List<string>();
            string scenario = AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario;
            if (string.IsNullOrWhiteSpace(scenario)) scenario = "Base";
            values.Add(scenario);

            if (treeScenario.Nodes.Count > 0)
            {
                values.AddRange(GetAllNodes(treeScenario.Nodes[0])
                    .Where(node => node.Checked && !string.IsNullOrWhiteSpace(node.Name))
                    .Select(node => node.Name));
            }

            return string.Join(", ", values.Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Only builds the controls; Init must be called before the chart, combos or tree hold any
        /// data.
        /// </summary>
        public frmAssetSWMMScatterGraph()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the graph from a saved GraphInfo by resolving its asset type and id in the
        /// current model. It returns false when the model or the asset is missing.
        /// </summary>
        public bool Init(GraphInfo pGraphInfo)
        {
            m_bInit = true;

            if (ModelService.GetInstance().SWMMModelInfo == null)
            {
                return false;
            }

            // The asset type is stored as an int in GraphInfo and cast back to SewerAssetType for
            // the lookup.
            object pAsset = ModelService.GetInstance().SWMMModelInfo.GetModelElmInfo((SewerAssetType)(pGraphInfo.AssetType), pGraphInfo.AssetId, 0, true);
            if (pAsset == null) return false;

            bool bRet = Init(pAsset, true, pGraphInfo);

            m_bInit = false;

            return bRet;
        }

        /// <summary>
        /// Main setup path. It validates the asset, loads options and output, fills the X combo,
        /// optionally rebuilds the scenario tree, draws the chart, and then applies any GraphInfo
        /// selections. It returns false, usually after a warning, when the asset is null, not an
        /// IAsset, inactive, of a rejected type, or has no output while no GraphInfo was given.
        /// </summary>
        public bool Init(object pAsset, bool bPopulateTree = true, GraphInfo? pGraphInfo = null)
        {
            m_bInit = true;

            m_pAsset = pAsset;
            if (m_pAsset == null)
            {
                return false;
            }

            // The warning is shown only for a non-null object that is not an IAsset; a null object
            // returns false silently.
            if (m_pAsset is not IAsset)
            {
                ServiceModule.ShowMsg(
                    "Please select a digital twin asset to view graph.",
                    MessageCategory.NotifyWarning);
                return false;
            }

            var nNetworkIndex = -1;

            IAsset pSWMMAsset = (IAsset)m_pAsset;
            m_sID = pSWMMAsset.AssetId;

            m_sDescription = pSWMMAsset.Description;
            if (m_sDescription != null) m_sDescription = m_sDescription.Trim();

            nNetworkIndex = pSWMMAsset.NetworkIndex;

            // Inactive assets are rejected before any output is read.
            if (pSWMMAsset.Active == false)
            {
                ServiceModule.ShowMsg($"Please select an active asset to view graph.",
                    MessageCategory.NotifyWarning);
                return false;
            }

            // Negative type codes and subcatchments are both rejected with the same warning.
            int nType = ModelWrapper.GetAssetType(pSWMMAsset);
            if (nType < 0 || nType == (int)CyneTra.Core.Common.SewerAssetType.SUBCATCHMENT)
            {
                ServiceModule.ShowMsg($"Please select a node, link or subcatchment to view graph.",
                    MessageCategory.NotifyWarning);
                return false;
            }

            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return false;
            // Options are taken from the saved GraphInfo when it carries any; otherwise the first
            // Init restores defaults and later calls keep the user's current options.
            if (m_pGraphOptions == null || pGraphInfo?.Options != null) {
                m_pGraphOptions = GraphOptionPersistence.Restore(pGraphInfo, assetRegInfo);
            }

            m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues!.Value;
            m_nAssetType = (SewerAssetType)nType;

            m_nTimeLabelOption = m_pGraphOptions.TimeLabel!.Value;
            string sActiveScenario = assetRegInfo.ActiveScenario;
            // Fills the conduit depth and flow limits that the output reader needs; for other
            // asset types both are 0.
            GetLinkValues(pSWMMAsset, ref m_rLinkMaxDepth, ref m_rLinkMaxQ);
            m_pOutput = AssetModule.ReadSWMMOutputTSData(sActiveScenario, (int)m_nAssetType, nNetworkIndex,
                m_rLinkMaxDepth, m_rLinkMaxQ, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision, pGraphInfo == null);

            // A saved graph (pGraphInfo set) may still open without output, so it can be shown and
            // saved again with its stored parameter.
            bool bHaveOutput = m_pOutput is { Count: > 0 };
            if (!bHaveOutput && pGraphInfo == null)
            {
                return false;
            }

            if (bHaveOutput)
            {
                // The system rows and time info are read only when the asset has output, and a
                // failed time read aborts Init with the reader's message.
                m_pSystemOutput = AssetModule.ReadSWMMSystemTSData(sActiveScenario);
                long nCountInOutput = 0;
                string sMessage = "";
                if (!AssetModule.ReadSWMMOutputTimeInfo(sActiveScenario, ref m_nStartTime, ref m_nTimeStep,
                        ref nCountInOutput, ref sMessage))
                {
                    ServiceModule.ShowMsg(sMessage, MessageCategory.NotifyWarning);
                    return false;
                }
            }
            else
            {
                // Defaults used when there is no output: no system rows, start 0 and a one-hour
                // step.
                m_pSystemOutput = null;
                m_nStartTime = 0;
                m_nTimeStep = 3600;
            }

            // The X combo is filled before any selection is made. Changing its SelectedIndex runs
            // cmbParameter_SelectedIndexChanged, which reads m_pOutput and m_pSystemOutput, so
            // both must already be loaded at this point.
            cmbParameter.Items.Clear();
            if (bHaveOutput)
            {
                foreach (var item in m_pOutput![0])
                {
                    if (item.Key == "Status") continue;

                    cmbParameter.Items.Add(item.Key);
                }
            }
            else if (!string.IsNullOrWhiteSpace(pGraphInfo.Parameter))
            {
                cmbParameter.Items.Add(pGraphInfo.Parameter);
            }

            // Order of choice: the parameter last used for this asset type (stored by
            // ApplyCloseState), otherwise the first item.
            if (cmbParameter.Items.Count > 0)
            {
                var sAssetType = assetRegInfo.GetActiveGraphParameter((int)m_nAssetType);
                if (!string.IsNullOrEmpty(sAssetType)) 
                    WinControl.SelectComboItem(cmbParameter, sAssetType, "");

                if (cmbParameter.SelectedIndex < 0)
                    cmbParameter.SelectedIndex = 0;
            }

            m_nFlowUnit = ModelWrapper.GetSWMMFlowUnit();

            // Workspace reselection through AfterAssetSelected can pass false here to keep the
            // existing tree and its checks.
            if (bPopulateTree) PopulateTree();
            RefreshChart();

            Text = @"Graph - Scatter - " + m_nAssetType + " - " + m_sID +
                   (string.IsNullOrEmpty(m_sDescription) ? "" : ", " + m_sDescription);

            // The saved X and Y parameters are applied after the default selection, so they win
            // when present in the combos.
            if (pGraphInfo != null)
            {
                WinControl.SelectComboItem(cmbParameter, pGraphInfo.Parameter, "");
                WinControl.SelectComboItem(cmbCompareParameter, pGraphInfo.CompareParameter, "");
                if (pGraphInfo.Scenarios != null && pGraphInfo.Scenarios.Count > 0)
                {
                    if (treeScenario.Nodes.Count > 0)
                    {
                        var list = GetAllNodes(treeScenario.Nodes[0]);

                        foreach (TreeNode node in list)
                        {
                            // Nodes that are already checked and the grayed current node are
                            // skipped; every other node is checked when its name is in the saved
                            // list, and each check raises AfterCheck and redraws.
                            if (node.Checked) continue;
                            if (node.ForeColor == SystemColors.GrayText) continue;

                            var sScenarioName = node.Name;
                            if (string.IsNullOrEmpty(sScenarioName)) continue;

                            if (pGraphInfo.Scenarios.Contains(sScenarioName))
                            {
                                node.Checked = true;
                            }
                        }
                    }
                }
            }

            m_bInit = false;
            NotifyWorkspacePresentationChanged();
            return true;
        }

        /// <summary>
        /// Reads the limits from the asset object itself; only Conduit instances give non-zero
        /// values.
        /// </summary>
        private void GetLinkValues(IAsset pAsset, ref double rMaxDepth, ref double rMaxQ)
        {
            rMaxDepth = 0;
            rMaxQ = 0;

            if (pAsset is Conduit)
            {
                Conduit pConduit = (Conduit)pAsset;
                rMaxDepth = pConduit.DepthMax;
                rMaxQ = pConduit.GetMaxQ();
            }

            return;
        }

        /// <summary>
        /// Same as the other overload, but finds the conduit by id in the current model, so it
        /// works for assets in other scenarios' outputs.
        /// </summary>
        private void GetLinkValues(SewerAssetType nAssetType, string sID, ref double rMaxDepth, ref double rMaxQ)
        {
            rMaxDepth = 0;
            rMaxQ = 0;
            if (nAssetType == CyneTra.Core.Common.SewerAssetType.CONDUIT && !string.IsNullOrEmpty(sID))
            {
                SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null) return;
                if (pSWMMModelInfo.Conduits == null) return;
                // The id comparison is exact and case-sensitive; the first matching conduit wins.
                Conduit? pConduit = pSWMMModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sID);
                if (pConduit == null) return;
                rMaxDepth = pConduit.DepthMax;
                rMaxQ = pConduit.GetMaxQ();
            }

            return;
        }

        #region Data Prep

        /// <summary>
        /// Builds the scenario tree with "Base" as the single root and child scenarios nested under
        /// their parents. The active scenario's node is grayed, checked and suffixed "(Current)",
        /// and the tree handlers use that gray color to lock it.
        /// </summary>
        private void PopulateTree()
        {
            var list = AssetService.GetInstance().GetScenarioInfos();
            // With no scenario list the method returns before clearing, so any existing tree is
            // kept as it was.
            if (list == null || list.Count < 1) return;

            var sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            treeScenario.Nodes.Clear();
            treeScenario.CheckBoxes = true;


            // Base is always added, even when no scenario lists it as a parent.
            TreeNode baseNode = new TreeNode { Name = "Base", Text = "Base" };

            // An empty active scenario name counts as Base, matching the "Base" fallback used
            // elsewhere in this form.
            if (string.IsNullOrEmpty(sActiveScenario) || sActiveScenario.ToUpper() == "BASE")
            {
                baseNode.ForeColor = SystemColors.GrayText;
                // Checked is set before the node is added to the tree, so no AfterCheck refresh
                // runs during population.
                baseNode.Checked = true;
                baseNode.Text = @"Base (Current)";
            }

            treeScenario.Nodes.Add(baseNode);

            // Top-level scenarios are those whose Parenent equals "BASE" case-insensitively.
            var nodeList = list.Where(p => p.Parenent.ToUpper() == "BASE").ToList();
            if (nodeList.Count < 1) return;

            AddBranchNodes(list, nodeList, baseNode, sActiveScenario);

            treeScenario.ExpandAll();
        }

        /// <summary>
        /// Recursively adds each scenario and then the scenarios whose Parenent matches its name,
        /// case-insensitively. A scenario with an empty name is skipped together with everything
        /// below it.
        /// </summary>
        private void AddBranchNodes(List<ScenarioInfo> pAllScenarios, List<ScenarioInfo> pList, TreeNode pParentNode,
            string sActiveScenario)
        {
            foreach (var item in pList)
            {
                var sName = item.Name;
                if (string.IsNullOrEmpty(sName)) continue;

                TreeNode node = new TreeNode { Name = sName, Text = sName };

                if (!string.IsNullOrEmpty(sActiveScenario) && sName.ToUpper() == sActiveScenario.ToUpper())
                {
                    node.ForeColor = SystemColors.GrayText;
                    node.Checked = true;
                    node.Text = sName + @" (Current)";
                }

                pParentNode.Nodes.Add(node);

                var nodeList = pAllScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();
                if (nodeList == null || nodeList.Count < 1) continue;

                AddBranchNodes(pAllScenarios, nodeList, node, sActiveScenario);
            }
        }

        /// <summary>
        /// X comes from sParameter and Y from sParameter2, read from pOutput2 when given (the
        /// system output). Absolute values are applied to both when enabled.
        /// </summary>
        private List<TSPoint>? GetDatapoints(List<Dictionary<string, float>> m_pOutput, string sParameter,
            string sParameter2, double nStartTime = 0, long nTimeStep = 3600,
            List<Dictionary<string, float>>? pOutput2 = null)
        {
            // A missing X parameter gives null; a list without rows, or whose first row lacks the
            // X key, gives an empty list instead.
            if (string.IsNullOrEmpty(sParameter)) return null;
            // The parameter named m_pOutput hides the field, so the body reads whichever list the
            // caller passes.
            try
            {
                List<TSPoint> pList = new List<TSPoint>();

                if (m_pOutput != null && m_pOutput.Count > 0)
                {
                    if (m_pOutput[0].ContainsKey(sParameter))
                    {
                        for (int i = 0; i < m_pOutput.Count; i++)
                        {
                            // Every row is indexed by the key found in the first row; a row
                            // missing it throws and ends in the catch below.
                            var rValue = m_pOutput[i][sParameter];

                            if (m_bAbsoluteValue)
                            {
                                rValue = Math.Abs(rValue);
                            }

                            // With no Y parameter, every point gets Y = 0.
                            float rValue2 = 0;
                            if (!string.IsNullOrEmpty(sParameter2))
                            {
                                // Y is read from the system rows when given, using the same row
                                // index i, and otherwise from the same asset rows. Example: rows
                                // {A:-2, B:0.5} and {A:3, B:0.7}, with X "A", Y "B" and absolute
                                // values on, give points (2, 0.5) and (3, 0.7).
                                rValue2 = (pOutput2 ?? m_pOutput)[i][sParameter2];
                                if (m_bAbsoluteValue)
                                {
                                    rValue2 = Math.Abs(rValue2);
                                }
                            }

                            pList.Add(new TSPoint { X = rValue, Y = rValue2 });
                        }
                    }
                }

                return pList;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.NotifyWarning);
                return null;
            }
        }

        /// <summary>
        /// Loads the same asset from another scenario's output by id, then pairs X and Y through
        /// the list-based overload. It returns null when there is no registry info, no output, or
        /// the time info cannot be read.
        /// </summary>
        private List<TSPoint>? GetDatapoints(string sScenario, SewerAssetType nAssetType, string sID, string sParameter,
            string sParameter2, bool bIsSystemItem = false)
        {
            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return null;
            List<Dictionary<string, float>>? m_pOutput = null;

            double rMaxDepth = 0;
            double rMaxQ = 0;
            // Conduit limits come from the current model by id, since no asset object is at hand
            // for the other scenario.
            GetLinkValues(nAssetType, sID, ref rMaxDepth, ref rMaxQ);

            m_pOutput = AssetModule.ReadSWWMMOutputTSData(sScenario, (int)nAssetType, sID,
                rMaxDepth, rMaxQ, pAssetRegInfo.FlowPrecision, pAssetRegInfo.OutputPrecision);
            if (m_pOutput == null || m_pOutput.Count < 1) return null;

            double nStartTime = 0;
            long nTimeStep = 3600;
            long nCountInOutput = 0;
            string sMessage = "";

            if (!AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref nStartTime, ref nTimeStep, ref nCountInOutput, ref sMessage))
            {
                ServiceModule.ShowMsg(sMessage, MessageCategory.NotifyWarning);
                return null;
            }
            
            // System rows are read from that same scenario only when Y is a "System -" item.
            return GetDatapoints(m_pOutput, sParameter, sParameter2, nStartTime, nTimeStep,
                bIsSystemItem ? AssetModule.ReadSWMMSystemTSData(sScenario) : null);
        }

        /// <summary>
        /// Depth-first, pre-order flattening: the root comes first, then each child followed by its
        /// own descendants.
        /// </summary>
        private List<TreeNode> GetAllNodes(TreeNode root)
        {
            var list = new List<TreeNode>();

            list.Add(root);

            foreach (TreeNode node in root.Nodes)
            {
                list.AddRange(GetAllNodes(node));
            }

            return list;
        }

        #endregion


        /// <summary>
        /// Picks a named system color from the KnownColor values, with the index drawn from 28 up
        /// to but not including the last value, to tell scenario series apart.
        /// </summary>
        private Color GetRandomColor()
        {
            Random pRnd = new Random();
            var values = (KnownColor[])Enum.GetValues(typeof(KnownColor));
            var rnd = values[pRnd.Next(28, values.Length - 1)];
            return Color.FromKnownColor(rnd);
        }

        /// <summary>
        /// Rebuilds the whole chart from the combos and tree: a main series for the active
        /// scenario, then one series per checked, non-grayed scenario whose run file exists. It
        /// draws nothing unless a Y parameter is chosen. When bSetRange is true, the Y range is
        /// fixed to rMin..rMax; otherwise it goes back to automatic.
        /// </summary>
        private void RefreshChart(bool bSetRange = false, double rMax = 0,
            double rMin = 0)
        {
            // Series are cleared before any early return, so a missing registry or an empty Y
            // leaves an empty chart rather than stale points.
            chart.Series.Clear();

            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;

            if (string.IsNullOrEmpty(cmbCompareParameter.Text)) return;

            bool bIsSystemItem = false;

            string sParameter2 = "";
            string sParameter2WithoutSystem = "";

            // Compare items prefixed "System -" come from ResetCompareCombo. The name after the
            // first "-" token is the key read from the system output.
            if (!string.IsNullOrEmpty(cmbCompareParameter.Text) &&
                cmbCompareParameter.Text.IndexOf("System -") >= 0)
            {
                sParameter2 = sParameter2WithoutSystem = StringHandling.TrimFirstToken(cmbCompareParameter.Text, "-");
                bIsSystemItem = true;
            }
            else
            {
                sParameter2 = cmbCompareParameter.Text;
            }

            // Both axes are read from the asset rows, except that a system Y is read from
            // m_pSystemOutput at the same row index.
            var pList = GetDatapoints(m_pOutput, cmbParameter.Text, sParameter2, m_nStartTime, m_nTimeStep,
                bIsSystemItem ? m_pSystemOutput : null);

            List<Pollutant> pPollutantList = ModelWrapper.GetPollutantList();
            string sBODPollutantName = ModelWrapper.GetBODPollutantName();


            // The unit is looked up for the X parameter name and for the Y name with any "System
            // -" prefix removed.
            var bIsNode = pAssetRegInfo.IsNode((int)m_nAssetType, false);
            var sUnit = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, cmbParameter.Text, pPollutantList, sBODPollutantName,
                pAssetRegInfo.SWMMUnitInfos, bIsNode);

            var sUnit2 = "";
            if (bIsSystemItem)
                sUnit2 = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, sParameter2WithoutSystem, pPollutantList,
                    sBODPollutantName, pAssetRegInfo.SWMMUnitInfos, bIsNode); //System items are independent of assets
            else
                sUnit2 = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, sParameter2, pPollutantList, sBODPollutantName,
                    pAssetRegInfo.SWMMUnitInfos, bIsNode);

            // True only for system Y items, which colors the main series DeepSkyBlue.
            bool bHaveRealtimeData = !string.IsNullOrWhiteSpace(sParameter2WithoutSystem);

            string sScenario = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sScenario)) sScenario = "Base";

            // The main series is named after the asset and the active scenario, with "Base" used
            // when none is set.
            var sReportTitle = m_sID + " (" + sScenario + ")";
            Series series = new Series(sReportTitle, ViewType.Point);

            series.DataSource = pList;
            chart.Series.Add(series);

            // The point series binds to TSPoint by property name: X as argument, Y as value, both
            // numeric.
            series.ArgumentScaleType = ScaleType.Numerical;
            series.ArgumentDataMember = "X";
            series.ValueScaleType = ScaleType.Numerical;
            series.ValueDataMembers.AddRange(new[] { "Y" });


            if (bHaveRealtimeData)
                series.View.Color = Color.DeepSkyBlue;

            // The diagram is read after the first series is added, and its axis titles are set on
            // every refresh.
            XYDiagram? diagram = (XYDiagram?)chart.Diagram;

            diagram.AxisX.Title.Visibility = DefaultBoolean.True;
            diagram.AxisX.Title.Alignment = StringAlignment.Center;
            diagram.AxisX.Title.Text = cmbParameter.Text + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");

            diagram.AxisY.Title.Visibility = DefaultBoolean.True;
            diagram.AxisY.Title.Alignment = StringAlignment.Center;
            diagram.AxisY.Title.Text = cmbCompareParameter.Text + (string.IsNullOrEmpty(sUnit2) ? "" : " (" + sUnit2 + ")");

            // The zero-level option follows chkShowZero, which the designer file keeps hidden.
            diagram.AxisY.WholeRange.AlwaysShowZeroLevel = chkShowZero.Checked;

            if (treeScenario.Nodes.Count > 0)
            {
                //loop through scenario tree


                var list = GetAllNodes(treeScenario.Nodes[0]);

                foreach (TreeNode node in list)
                {
                    if (!node.Checked) continue;
                    // The grayed node is the active scenario, which is already drawn as the main
                    // series.
                    if (node.ForeColor == SystemColors.GrayText) continue;

                    var sScenarioName = node.Name;
                    if (string.IsNullOrEmpty(sScenarioName)) continue;

                    // Scenarios with no model run file on disk are skipped silently.
                    var sScenarioFile = CyneTra.Application.AssetService.GetInstance().GetModelRunPath(sScenarioName);
                    if (!File.Exists(sScenarioFile)) continue;

                    var dl = GetDatapoints(sScenarioName, m_nAssetType, m_sID, cmbParameter.Text, sParameter2, bIsSystemItem);
                    // A null or empty result from the scenario read is also skipped, so no empty
                    // series is added.
                    if (dl == null || dl.Count < 1) continue;

                    var se = new Series(m_sID + " (" + sScenarioName + ")", ViewType.Point);

                    se.DataSource = dl;
                    chart.Series.Add(se);

                    se.ArgumentScaleType = ScaleType.Numerical;
                    se.ArgumentDataMember = "X";
                    se.ValueScaleType = ScaleType.Numerical;
                    se.ValueDataMembers.AddRange(new[] { "Y" });

                    // Each refresh assigns new random colors, so scenario series may change color
                    // between redraws.
                    se.View.Color = GetRandomColor();
                }
            }

            diagram.EnableAxisXZooming = true;

            // GraphOptions passes its dialog's Y range here; all other callers leave the range
            // automatic.
            if (bSetRange)
            {
                diagram.AxisY.WholeRange.MaxValue = rMax;
                diagram.AxisY.WholeRange.MinValue = rMin;
            }
            else
            {
                diagram.AxisY.WholeRange.Auto = true;
            }

            // Removes any extra panes from the diagram, leaving only its default pane.
            diagram.Panes.Clear();
        }


        /// <summary>
        /// Parses each point's Time text with DateTime.Parse and sorts the points by time; a parse
        /// failure throws to the caller.
        /// </summary>
        private List<(DateTime, double)> GetDateTimeList(List<TMDataPoint> pList)
        {
            var ds = pList.Select(x => (DateTime.Parse(x.Time), x.Value)).ToList();
            ds = ds.OrderBy(x => x.Item1).ToList();
            return ds;
        }

        /// <summary>
        /// Turns time-stamped samples into (elapsed steps, value) points. X is the offset from the
        /// first sample plus the gap between the first two samples, in seconds, divided by
        /// nTimeStep.
        /// </summary>
        private List<TSPoint>? GetDatapoints(List<TMDataPoint> pStringList, string sParameter, int nTimeStep = 3600)
        {
            if (string.IsNullOrEmpty(sParameter)) return null;
            try
            {
                var parameters = GetDateTimeList(pStringList);
                if (parameters == null || parameters.Count < 1) return null;

                var dStartTime = parameters[0].Item1;

                double nStartTime = 0;
                // With a single sample the offset stays 0, so that sample lands at X = 0.
                if (parameters.Count > 1)
                {
                    nStartTime = (parameters[1].Item1 - dStartTime).TotalSeconds;
                }

                List<TSPoint> pList = new List<TSPoint>();

                if (parameters != null && parameters.Count > 0)
                {
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        var rValue = (float)parameters[i].Item2;
                        if (m_bAbsoluteValue)
                        {
                            rValue = Math.Abs(rValue);
                        }

                        var rTime = parameters[i].Item1 - dStartTime;
                        var rDateTime = rTime.TotalSeconds + nStartTime;

                        // Example: samples at 00:00, 00:15 and 00:30 with nTimeStep 3600 give an
                        // offset of 900 s, so X values are 0.25, 0.5 and 0.75.
                        var rTimeInHour = rDateTime / nTimeStep;
                        pList.Add(new TSPoint { X = rTimeInHour, Y = rValue });
                    }
                }

                return pList;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.NotifyWarning);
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
        /// The Y choices depend on the X choice, so the compare combo is rebuilt before the chart
        /// is redrawn.
        /// </summary>
        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetCompareCombo();
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }

        /// <summary>
        /// Refills the Y combo with a blank entry, every asset parameter except "Status" and the
        /// current X, and each system parameter with a "System - " prefix, which RefreshChart later
        /// detects. It then tries to reselect the previous Y text.
        /// </summary>
        private void ResetCompareCombo()
        {
            // Without asset output the old items are kept unchanged.
            if (m_pOutput is not { Count: > 0 }) return;

            string sSelection = cmbCompareParameter.Text;
            cmbCompareParameter.Items.Clear();
            // The leading blank item lets the user clear Y, which makes RefreshChart draw nothing.
            cmbCompareParameter.Items.Add("");
            foreach (var item in m_pOutput[0])
            {
                if (item.Key == "Status") continue;
                if (item.Key == cmbParameter.Text) continue;

                cmbCompareParameter.Items.Add(item.Key);
            }

            if (m_pSystemOutput is { Count: > 0 })
            {
                foreach (var item in m_pSystemOutput[0])
                {
                    cmbCompareParameter.Items.Add("System - " + item.Key);
                }
            }

            // If the previous Y was the new X, it is no longer in the list and cannot be
            // reselected.
            WinControl.SelectComboItem(cmbCompareParameter, sSelection, "");
        }

        /// <summary>
        /// The grayed current-scenario node cannot be selected.
        /// </summary>
        private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }

        /// <summary>
        /// Canceling here keeps the current scenario checked; this also covers programmatic Checked
        /// changes.
        /// </summary>
        private void treeScenario_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }

        /// <summary>
        /// Changes on the grayed node do not redraw the chart.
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

        private void chkShowZero_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        /// <summary>
        /// Opens the options dialog on a snapshot of the current chart and options. Legend, time
        /// label and absolute value are saved first, so that a change to any of them triggers a
        /// full redraw with the dialog's Y range; otherwise only the Y range is applied. The X
        /// range is applied last in both cases.
        /// </summary>
        private void GraphOptions()
        {
            XYDiagram pXYDiagram = (XYDiagram)chart.Diagram;

            if (pXYDiagram == null) return;

            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return;

            // These values are copied before the dialog so later comparison can detect a change.
            GraphLegendLabelField? legendLabelField = m_pGraphOptions!.LegendLabelField;
            TimeLabelOption timeLabel = m_nTimeLabelOption;
            GraphOptionInfo pOption = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions);

            frmAssetGraphOptions frmOption = new frmAssetGraphOptions();
            // If the dialog fails to initialize or is canceled, nothing changes.
            if (!frmOption.Init(pOption, m_bAbsoluteValue, false)) return;

            frmOption.ShowDialog(this);
            if (!frmOption.m_bOK) return;

            // The edited options are stored as a copy, so later edits to pOption do not reach the
            // stored options.
            m_pGraphOptions = pOption.Copy();
            if (m_bAbsoluteValue != frmOption.m_bAbsoluteValue ||
                                    legendLabelField != m_pGraphOptions.LegendLabelField ||
                                    timeLabel != m_pGraphOptions.TimeLabel)
            {
                m_nTimeLabelOption = m_pGraphOptions.TimeLabel!.Value;

                m_bAbsoluteValue = frmOption.m_bAbsoluteValue;

                RefreshChart(true, pOption.Max, pOption.Min);
            }
            else
            {
                pXYDiagram.AxisY.WholeRange.MaxValue = pOption.Max;
                pXYDiagram.AxisY.WholeRange.MinValue = pOption.Min;
            }

            // The X range is set only when MaxX is greater than MinX; for example MinX 0 and MaxX
            // 0 leave the X axis as it is.
            if (pOption.MaxX > pOption.MinX)
            {
                pXYDiagram.AxisX.WholeRange.MaxValue = pOption.MaxX;
                pXYDiagram.AxisX.WholeRange.MinValue = pOption.MinX;
            }
        }

        /// <summary>
        /// A right-button release anywhere on the chart opens the options dialog.
        /// </summary>
        private void chart_MouseUp(object? sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;

            GraphOptions();
        }

        /// <summary>
        /// Fixes the Y axis to the given limits with zero side margins, so the axis ends exactly at
        /// those values.
        /// </summary>
        private void SetMaxMinRange(double rMax, double rMin)
        {
            XYDiagram pXYDiagram = (XYDiagram)chart.Diagram;
            if (pXYDiagram == null) return;

            pXYDiagram.AxisY.WholeRange.MaxValue = rMax;
            pXYDiagram.AxisY.WholeRange.MinValue = rMin;
            pXYDiagram.AxisY.WholeRange.SideMarginsValue = 0;
        }

        private void cmbCompareParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }

        /// <summary>
        /// Shows the active scenario's rows as a time table: X parameter in column 1 and, when a Y
        /// is chosen, the Y parameter in column 2. Unlike the chart, it uses the raw stored values
        /// without absolute conversion.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            if (m_pOutput == null || m_pOutput.Count < 1) return;

            var sParameter = cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter)) return;

            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;
            var bIsNode = pAssetRegInfo.IsNode((int)m_nAssetType, false);
            // No pollutant list or BOD name is passed here, unlike RefreshChart's unit lookups.
            var sUnit = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, cmbParameter.Text, null, "",
                pAssetRegInfo.SWMMUnitInfos, bIsNode);
            var sUnit2 = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, cmbCompareParameter.Text, null, "",
                pAssetRegInfo.SWMMUnitInfos, bIsNode);

            bool bHaveRealtimeData = !string.IsNullOrWhiteSpace(cmbCompareParameter.Text);

            var sScenario = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sScenario)) sScenario = "Base";

            SWMMModelInfo pSWMMModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null) return;

            try
            {
                var dl = new List<TSDataInfo>();

                // Converts the step from seconds to days, for example 3600 / 86400 ≈ 0.041667.
                var nTimeIntervalInDay = m_nTimeStep / (24.0 * 60.0 * 60.0);
                var sTime = "";


                if (m_pOutput != null && m_pOutput.Count > 0)
                {
                    if (m_pOutput[0].ContainsKey(sParameter))
                    {
                        for (int i = 0; i < m_pOutput.Count; i++)
                        {
                            // Row i is stamped one step after its start, so the first row is start
                            // + 1 step: with a 3600 s step and a start of 0, row 0 gets 0.041667
                            // days.
                            double rTime = (m_nStartTime + (nTimeIntervalInDay * (i + 1)));
                            sTime = SWMMModelInfo.GetSWMMTime(rTime);

                            TSDataInfo pTSDataInfo = new TSDataInfo();
                            pTSDataInfo.ID = sTime;

                            pTSDataInfo.Field1 = m_pOutput[i][sParameter];
                            if (bHaveRealtimeData)
                            {
                                // Y is read with the full combo text as the key; any lookup
                                // failure goes to the catch below and is shown as a warning.
                                pTSDataInfo.Field2 = m_pOutput[i][cmbCompareParameter.Text];
                            }

                            dl.Add(pTSDataInfo);
                        }
                    }
                }

                // The report takes 21 column descriptors, Time plus 20 value fields, and all start
                // hidden.
                var dfi = new FieldDisplayInfo[21];

                for (int ii = 0; ii < 21; ii++)
                {
                    dfi[ii] = new FieldDisplayInfo();
                    dfi[ii].Visible = false;
                }

                dfi[0].Visible = true;
                dfi[0].Caption = "Time";


                dfi[1].Visible = true;
                dfi[1].Caption = cmbParameter.Text + " - " + sScenario +
                                 (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");

                if (bHaveRealtimeData)
                {
                    dfi[2].Visible = true;
                    dfi[2].Caption = cmbCompareParameter.Text + " - " + sScenario +
                                     (string.IsNullOrEmpty(sUnit2) ? "" : " (" + sUnit2 + ")");
                }


                frmGraphDataReport pForm = new frmGraphDataReport();
                // If the report form cannot be initialized, no dialog is shown.
                if (!pForm.Init("Report - Time Series - " + m_nAssetType + " - " + m_sID, dl, dfi)) return;

                pForm.ShowDialog();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.NotifyWarning);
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
        /// Shows every asset parameter except "Status" as columns over the active scenario's rows,
        /// using the same time stamps as btnReport_Click.
        /// </summary>
        private void mnuAllParameterReport_Click(object sender, EventArgs e)
        {
            if (m_pOutput == null || m_pOutput.Count < 1) return;

            var sParameter = cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter)) return;


            var sScenario = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sScenario)) sScenario = "Base";

            SWMMModelInfo pSWMMModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null) return;

            // Example: first-row keys Status, A and B give nItemCount 2, a parameter list [A, B]
            // and columns Time, A, B.
            int nItemCount = m_pOutput[0].Count;
            if (m_pOutput[0].ContainsKey("Status")) nItemCount--;

            if (nItemCount < 1) return;

            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;
            // The list is filled in the first row's enumeration order, skipping "Status", so it
            // holds exactly nItemCount names.
            string[] sParameterList = new string[nItemCount];
            int nIndex = 0;

            foreach (var item in m_pOutput[0])
            {
                if (item.Key == "Status") continue;
                sParameterList[nIndex] = item.Key;
                nIndex++;
            }

            var dfi = new FieldDisplayInfo[21];

            for (int ii = 0; ii < 21; ii++)
            {
                dfi[ii] = new FieldDisplayInfo();
                dfi[ii].Visible = false;
            }

            dfi[0].Visible = true;
            dfi[0].Caption = "Time";

            // Columns follow the dictionary order of the first row. TSDataInfo holds at most 20
            // value fields, so parameters past the 20th are left out.
            for (int ii = 1; ii <= nItemCount && ii < dfi.Length; ii++)
            {
                var sUnit = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, sParameterList[ii - 1], null, "",
                    pAssetRegInfo.SWMMUnitInfos,
                    pAssetRegInfo.IsNode((int)m_nAssetType, false));
                dfi[ii].Visible = true;
                dfi[ii].Caption = sParameterList[ii - 1] +
                                  (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");
                dfi[ii].DecimalPlaces = 2;
            }

            try
            {
                var dl = new List<TSDataInfo>();

                var nTimeIntervalInDay = m_nTimeStep / (24.0 * 60.0 * 60.0);
                var sTime = "";

                for (int i = 0; i < m_pOutput.Count; i++)
                {
                    double rTime = (m_nStartTime + (nTimeIntervalInDay * (i + 1)));
                    sTime = SWMMModelInfo.GetSWMMTime(rTime);


                    TSDataInfo pTSDataInfo = new TSDataInfo();
                    pTSDataInfo.ID = sTime;

                    // Each parameter index maps to the TSDataInfo field of the same number;
                    // indexes above 20 match no case and are dropped.
                    for (int ii = 1; ii <= nItemCount; ii++)
                    {
                        var sParameterItem = sParameterList[ii - 1];
                        if (string.IsNullOrEmpty(sParameterItem)) continue;

                        switch (ii)
                        {
                            case 1:
                                pTSDataInfo.Field1 = m_pOutput[i][sParameterItem];
                                break;
                            case 2:
                                pTSDataInfo.Field2 = m_pOutput[i][sParameterItem];
                                break;
                            case 3:
                                pTSDataInfo.Field3 = m_pOutput[i][sParameterItem];
                                break;
                            case 4:
                                pTSDataInfo.Field4 = m_pOutput[i][sParameterItem];
                                break;
                            case 5:
                                pTSDataInfo.Field5 = m_pOutput[i][sParameterItem];
                                break;
                            case 6:
                                pTSDataInfo.Field6 = m_pOutput[i][sParameterItem];
                                break;
                            case 7:
                                pTSDataInfo.Field7 = m_pOutput[i][sParameterItem];
                                break;
                            case 8:
                                pTSDataInfo.Field8 = m_pOutput[i][sParameterItem];
                                break;
                            case 9:
                                pTSDataInfo.Field9 = m_pOutput[i][sParameterItem];
                                break;
                            case 10:
                                pTSDataInfo.Field10 = m_pOutput[i][sParameterItem];
                                break;
                            case 11:
                                pTSDataInfo.Field11 = m_pOutput[i][sParameterItem];
                                break;
                            case 12:
                                pTSDataInfo.Field12 = m_pOutput[i][sParameterItem];
                                break;
                            case 13:
                                pTSDataInfo.Field13 = m_pOutput[i][sParameterItem];
                                break;
                            case 14:
                                pTSDataInfo.Field14 = m_pOutput[i][sParameterItem];
                                break;
                            case 15:
                                pTSDataInfo.Field15 = m_pOutput[i][sParameterItem];
                                break;
                            case 16:
                                pTSDataInfo.Field16 = m_pOutput[i][sParameterItem];
                                break;
                            case 17:
                                pTSDataInfo.Field17 = m_pOutput[i][sParameterItem];
                                break;
                            case 18:
                                pTSDataInfo.Field18 = m_pOutput[i][sParameterItem];
                                break;
                            case 19:
                                pTSDataInfo.Field19 = m_pOutput[i][sParameterItem];
                                break;
                            case 20:
                                pTSDataInfo.Field20 = m_pOutput[i][sParameterItem];
                                break;
                        }
                    }

                    dl.Add(pTSDataInfo);
                }

                frmGraphDataReport pForm = new frmGraphDataReport();
                if (!pForm.Init("Report - Time Series - " + m_nAssetType + " - " + m_sID, dl, dfi)) return;

                pForm.ShowDialog();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.NotifyWarning);
            }
        }

        /// <summary>
        /// Callback from map selection. The same asset does nothing. Another asset of the same
        /// type, when a graph is already loaded, only swaps the output and keeps the combos and
        /// tree. Any other choice runs a full Init.
        /// </summary>
        private void AfterAssetSelected(int nAssetType, string sAssetID)
        {
            string sAssetID2 = sAssetID;
            if (string.IsNullOrEmpty(sAssetID2)) return;

            // True when the form has no asset yet; that case takes the full Init path with tree
            // population.
            bool bRefreshTextBox = m_pAsset == null || string.IsNullOrWhiteSpace(m_sID);
            if (sAssetID2 == m_sID && nAssetType == (int)m_nAssetType) return;

            SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null) return;

            if (!bRefreshTextBox && nAssetType == (int)m_nAssetType)
            {
                // A negative network index means the id was not found; the lookup also refreshes
                // the conduit limits by ref.
                int nNetworkIndex =
                    pSWMMModelInfo.GetNetworkIndex(sAssetID2, nAssetType, ref m_rLinkMaxDepth, ref m_rLinkMaxQ);
                if (nNetworkIndex < 0) return;

                m_sID = sAssetID2;
                m_sDescription = pSWMMModelInfo.GetAssetDescription((SewerAssetType)nAssetType, sAssetID2);

                // Only the asset rows are reloaded here; system rows, time info and combo items
                // are kept from before.
                RefreshOutput(nAssetType, nNetworkIndex);

                Text = @"Graph - Scatter - " + m_nAssetType + " - " + m_sID + 
                       (string.IsNullOrEmpty(m_sDescription) ? "" : ", " + m_sDescription);
                NotifyWorkspacePresentationChanged();
                return;
            }

            object? pAsset = pSWMMModelInfo.GetModelElmInfo((SewerAssetType)nAssetType, sAssetID2, 0, true);

            // A blank form gets a minimal GraphInfo, so Init still opens the graph when the new
            // asset has no output.
            GraphInfo? pGraphInfo = !bRefreshTextBox ? null : new GraphInfo
            {
                GraphType = GraphType.SewerScatter,
                AssetType = nAssetType,
                AssetId = sAssetID2
            };

            // On first load with a blank Y, the first non-blank Y item is chosen so a chart
            // appears; index 0 is the blank entry.
            if (Init(pAsset, bRefreshTextBox, pGraphInfo) && bRefreshTextBox 
                && string.IsNullOrWhiteSpace(cmbCompareParameter.Text) 
                && cmbCompareParameter.Items.Count > 1)
            {
                cmbCompareParameter.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Reloads asset rows for the active scenario with both precisions set to 2. When the read
        /// gives nothing, m_pOutput is still replaced but the chart is not redrawn.
        /// </summary>
        private void RefreshOutput(int nAssetType, int nNetworkIndex)
        {
            var sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            m_pOutput = AssetModule.ReadSWMMOutputTSData(sActiveScenario, nAssetType, nNetworkIndex,
                m_rLinkMaxDepth, m_rLinkMaxQ, 2, 2, true);

            if (m_pOutput == null || m_pOutput.Count < 1) return;

            RefreshChart();
        }


        /// <summary>
        /// Only one graph may pick assets at a time; this form holds the coordinator for the whole
        /// selection and releases it in finally, even if the wait throws.
        /// </summary>
        private async void btnSelect_Click(object? sender, EventArgs e)
        {
            if (!TryAcquireSelection()) return;

            ServiceModule.ShowMsg("Please select an asset on the map. Press Esc to cancel.", MessageCategory.NotifyWarning);
            try
            {
                await GraphWorkspaceService.SelectOneAssetWithWorkspaceHiddenAsync(
                    this, AssetIDType.SewerAssetIDTypeMask, AfterAssetSelected);
            }
            finally
            {
                GraphWorkspaceService.SelectionCoordinator.Release(this);
            }
        }

        private void frmAssetSWMMGraph_FormClosing(object? sender, FormClosingEventArgs? e)
        {
            ApplyCloseState();
        }

        /// <summary>
        /// Run once per form: it cancels any selection this form owns and stores the X parameter as
        /// the active one for this asset type, which Init prefers next time.
        /// </summary>
        private void ApplyCloseState()
        {
            if (m_bCloseStateApplied) return;
            m_bCloseStateApplied = true;
            GraphWorkspaceService.SelectionCoordinator.CancelIfOwner(this);

            AssetRegInfo? assetRegInfo = AssetService.GetInstance()?.AssetRegInfo;
            if (assetRegInfo != null)
            {
                string sAttribute = cmbParameter.Text;
                if (!string.IsNullOrEmpty(sAttribute))
                    assetRegInfo.SetActiveGraphParameter((int)m_nAssetType, sAttribute);
            }

            return;
        }

        /// <summary>
        /// When another graph holds the selection, that graph is brought forward and the user is
        /// warned, and false is returned.
        /// </summary>
        private bool TryAcquireSelection()
        {
            var coordinator = GraphWorkspaceService.SelectionCoordinator;
            if (coordinator.TryAcquire(this)) return true;

            var owner = coordinator.Owner;
            if (owner != null) GraphWorkspaceService.ActivateGraph(owner);
            ServiceModule.ShowMsg(
                "Another graph is currently selecting assets. Finish or cancel that selection first.",
                MessageCategory.NotifyWarning);
            return false;
        }

        /// <summary>
        /// Saves the graph under a user-given name, including the chart designer layout. A name
        /// matching an existing saved graph, ignoring case, replaces that entry; otherwise the
        /// graph is added.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            GraphInfo pGraphInfo = new GraphInfo();
            pGraphInfo.GraphType = GraphType.SewerScatter;

            pGraphInfo.AssetType = (int)m_nAssetType;
            pGraphInfo.AssetId = m_sID;
            pGraphInfo.Parameter = cmbParameter.Text;
            pGraphInfo.CompareParameter = cmbCompareParameter.Text;
            pGraphInfo.Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions);
            pGraphInfo.ChartLayout = ChartDesignerLayoutManager.CaptureLayout(chart);

            frmCreateSavedGraph frmSave = new frmCreateSavedGraph();

            if (frmSave.Init(pGraphInfo))
            {
                frmSave.ShowDialog();

                if (!frmSave.m_bOK) return;

                // The name is read from the same GraphInfo object after the dialog closes; an
                // empty name cancels the save.
                if (String.IsNullOrEmpty(pGraphInfo.Name)) return;


                var lst = AssetService.GetInstance().GetGraphInfos();
                if (lst == null) lst = new List<GraphInfo>();

                var index = lst.FindIndex(item => item.Name.ToUpper() == pGraphInfo.Name.ToUpper());

                var bInsertMode = true;
                if (index >= 0)
                {
                    lst[index] = pGraphInfo;
                    bInsertMode = false;
                }
                else lst.Add(pGraphInfo);


                // Scenarios are filled after the object is put into lst; since lst holds the same
                // reference, they are still saved.
                if (treeScenario.Nodes.Count > 0)
                {
                    //loop through scenario tree
                    var stateList = GetAllNodes(treeScenario.Nodes[0]);

                    pGraphInfo.Scenarios = new List<string>();
                    foreach (TreeNode node in stateList)
                    {
                        if (node.ForeColor == SystemColors.GrayText) continue;
                        if (!node.Checked) continue;

                        var sScenarioName = node.Name;
                        if (string.IsNullOrEmpty(sScenarioName)) continue;

                        pGraphInfo.Scenarios.Add(sScenarioName);
                    }
                }

                // The view list is updated only when the database save succeeds: a new entry is
                // added, or the existing items are refreshed for a replacement.
                var bRet = AssetService.GetInstance().SaveGraphInfoToDB(lst);
                if (bRet)
                {
                    if (DocWinData.Instance != null)
                    {
                        if (bInsertMode)
                            DocWinData.Instance.AddGraphItem(pGraphInfo);
                        else
                            DocWinData.Instance.UpdateGraphItems();
                    }
                }
            }
        }

        /// <summary>
        /// KeyPreview is set in the designer, so F1 is caught even when a child control has focus.
        /// </summary>
        private void frmAssetSWMMGraph_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1) AssetModule.ShowHelp(this, 17);
        }

        /// <summary>
        /// Opens the chart designer when a click on a 2D chart hits a series entry in the legend;
        /// clicks elsewhere are ignored.
        /// </summary>
        private void chart_MouseClick(object sender, MouseEventArgs e)
        {
            if (chart.Diagram == null) return;

            if (chart.Diagram.GetType() == typeof(XYDiagram3D)) return;

            ChartHitInfo? hitInfo = chart.CalcHitInfo(e.X, e.Y);
            if (hitInfo == null) return;
            if (!hitInfo.InLegend) return;

            SeriesBase? series = hitInfo.Series;
            if (series == null) return;

            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        private void btnDesigner_Click(object sender, EventArgs e)
        {
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        /// <summary>
        /// The refresh is queued with BeginInvoke because ItemCheck fires before the checked state
        /// changes, so the redraw runs after the new state is in place.
        /// </summary>
        private void lstAssets_ItemCheck(object? sender, ItemCheckEventArgs e)
        {
            if (m_bInit) return;

            this.BeginInvoke(new MethodInvoker(() => { RefreshChart(); }));
        }

        /// <summary>
        /// Renders the chart at its current size into a bitmap and puts it on the clipboard; the
        /// bitmap is disposed after SetImage returns.
        /// </summary>
        private void btnCopy_Click(object? sender, EventArgs e)
        {
            using (Bitmap bitmap = new Bitmap(chart.Width, chart.Height))
            {
                chart.DrawToBitmap(bitmap, new Rectangle(0, 0, chart.Width, chart.Height));
                Clipboard.SetImage(bitmap);
            }
        }

        private void chart_CustomDrawAxisLabel(object sender, CustomDrawAxisLabelEventArgs e)
        {
            // Both axes hold parameter values, not hours, so the chart's own numeric labels are
            // left unchanged whatever the time label option.
            return;

            AxisBase pAxis = e.Item.Axis;
            if (pAxis is not AxisX) return;

            double rTime = (double)e.Item.AxisValue;  //d1 based on hour
            if (m_nTimeLabelOption == TimeLabelOption.Clock){
                e.Item.Text = SWMMModelInfo.GetSWMMTime(m_nStartTime + (rTime / 24));
            }
            else{
                e.Item.Text = SWMMModelInfo.GetSWMM24HrTime(m_nStartTime + (rTime / 24));
            }
        }
    }
}
