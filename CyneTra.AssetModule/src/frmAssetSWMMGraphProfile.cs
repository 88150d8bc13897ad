/*
 * Charts a longitudinal profile of an ordered chain of SWMM links against distance along the
 * chain. The link IDs in lstAssets are the central state: map selection, a path search, an
 * upstream trace, a saved graph or end edits fill it, and PopulateProfileData turns them into node
 * and link records in m_pProfileData. Scenario output is then read, points are built for a time
 * step or the worst case, and RefreshChart rebuilds the series. m_bInit mutes the time-combo
 * handler during setup, and map picks share one coordinator across graphs. The workspace
 * interfaces expose the caption, time-step sync, refresh and a GraphInfo snapshot.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using Prism.Common;
using DevExpress.XtraCharts.Wizard;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using CyneTra.ArcGISNative;
using CyneTra.Editor.SWMM;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Core.SWMM;
using CyneTra.Core.GraphTree;
using CyneTra.Application;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Reflection;
using CsvHelper;
using CsvHelper.Configuration;

namespace CyneTra.AssetModule
{
    public partial class frmAssetSWMMGraphProfile : Form, IGraphWorkspaceDocument, IGraphWorkspacePersistable, IGraphWorkspaceTimeStepAware
    {
        /// <summary>
        /// Node and link records plus the chart-ready point lists for the current chain. It stays
        /// null until PopulateProfileData succeeds and is reset by btnClear_Click and
        /// InitEmptyAsync, so the handlers that read it check for null first; the profile-selection
        /// code in the designer part also reads its NodePoints, LinkPoints and LinkData.
        /// </summary>
        private SWMMAssetProfileData m_pProfileData;
        /// <summary>
        /// Current chart options, set by InitAsync, InitEmptyAsync or InitControlAsync and replaced
        /// by a fresh copy when the options dialog is accepted. RefreshChart falls back to defaults
        /// when it is null, but the rebuild paths read ShowProfileDualDrainage from it, so it has
        /// to be set before the first recalculation.
        /// </summary>
        private GraphOptionInfo m_pGraphOptions;
        /// <summary>
        /// Makes ApplyCloseState run once; FormClosing, Disposed and the workspace closing callback
        /// can each call it, and repeats skip the coordinator cancel and the unsubscription.
        /// </summary>
        private bool m_bCloseStateApplied;
        /// <summary>
        /// Kept so the handler is removed from the same property window it was added to, even if
        /// DocWinProperty.Instance later returns another object.
        /// </summary>
        private DocWinProperty _docWinProperty;

        public frmAssetSWMMGraphProfile()
        {
            // InitializeComponent must run first, because InitializeProfileSelection wires the
            // chart and the Select on Profile button that it creates.
            InitializeComponent();
            InitializeProfileSelection();
            // The tab caption is built from these boxes, so each edit tells the workspace host to
            // read it again.
            txtStartNode.TextChanged += (_, _) => NotifyWorkspacePresentationChanged();
            txtEndNode.TextChanged += (_, _) => NotifyWorkspacePresentationChanged();
            // Disposing without a FormClosing event still cancels a pending map pick owned by this
            // form and drops the property-window subscription.
            Disposed += (_, _) => ApplyCloseState();
            _docWinProperty = DocWinProperty.Instance;
            // Any edit in the property grid rebuilds the whole profile from the model through
            // RecalculateProfile.
            if (_docWinProperty != null) _docWinProperty.PropertyGridValueChanged += DocWinProperty_PropertyGridValueChanged;
        }

        Form IGraphWorkspaceDocument.WorkspaceForm => this;
        /// <summary>
        /// The caption falls back to the list when the node boxes are blank: the first link ID
        /// stands for the start, and the last one for the end only when there are two or more
        /// links. The qualifier is "Worst Case" or the time combo text, dropped when blank.
        /// Example: boxes empty, list [C1, C2, C3], time text 01:00 gives "Sewer Profile - C1 to C3
        /// — 01:00"; blank boxes and an empty list give plain "Sewer Profile".
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabCaption
        {
            get
            {
                string startNode = txtStartNode.Text?.Trim();
                string endNode = txtEndNode.Text?.Trim();
                if (string.IsNullOrWhiteSpace(startNode) && lstAssets.Items.Count > 0) startNode = lstAssets.Items[0]?.ToString();
                if (string.IsNullOrWhiteSpace(endNode) && lstAssets.Items.Count > 1)
                    endNode = lstAssets.Items[lstAssets.Items.Count - 1]?.ToString();
                string caption = string.IsNullOrWhiteSpace(startNode) && string.IsNullOrWhiteSpace(endNode)
                    ? "Sewer Profile"
                    : $"Sewer Profile - {startNode ?? "?"} to {endNode ?? "?"}";
                string qualifier = string.Join(" — ", new[] { m_bWorstCase ? "Worst Case" : cmbTime.Text }.Where(value => !string.IsNullOrWhiteSpace(value)));
                return string.IsNullOrWhiteSpace(qualifier) ? caption : $"{caption} — {qualifier}";
            }
        }
        string IGraphWorkspaceDocument.WorkspaceTabTooltip => ((IGraphWorkspaceDocument)this).WorkspaceTabCaption;
        public event EventHandler WorkspacePresentationChanged;

        /// <summary>
        /// Shows or hides the left panel and the top toolbar together; PerformLayout makes the
        /// Fill-docked chart take the freed space at once.
        /// </summary>
        void IGraphWorkspaceDocument.SetWorkspaceControlsVisible(bool visible)
        {
            panel1.Visible = visible;
            toolStrip1.Visible = visible;
            PerformLayout();
        }

        void IGraphWorkspaceDocument.OnWorkspaceActivated() => Focus();

        /// <summary>
        /// Ignored in worst-case mode and for indexes outside the combo. Assigning the index that
        /// is already selected raises no SelectedIndexChanged, so the handler is called directly;
        /// example: combo at 4, host pushes 4, points for step 4 are still rebuilt and drawn. The
        /// handler itself still returns early while m_bInit is set or when the combo holds fewer
        /// than two entries.
        /// </summary>
        void IGraphWorkspaceTimeStepAware.SetWorkspaceTimeStep(int timeStep)
        {
            if (m_bWorstCase || timeStep < 0 || timeStep >= cmbTime.Items.Count) return;
            if (cmbTime.SelectedIndex == timeStep) cmbTime_SelectedIndexChanged(cmbTime, EventArgs.Empty);
            else cmbTime.SelectedIndex = timeStep;
        }

        /// <summary>
        /// Reloads results without rebuilding the link list. The checked scenario names are
        /// captured first because PopulateTree clears and rebuilds the tree, then restored by name
        /// ignoring case; grey nodes are left out since PopulateTree checks the current scenario
        /// itself. m_bInit is held for the whole refresh so refilling and reselecting the time
        /// combo does not redraw halfway, and the finally block clears it even if a call throws.
        /// The work is synchronous, hence Task.CompletedTask.
        /// </summary>
        Task IGraphWorkspaceDocument.RefreshWorkspaceDataAsync()
        {
            // The model's active step, reapplied once the combo has been refilled.
            int activeTimeStep = ModelWrapper.GetActiveTimeStep();
            var scenarioSelection = treeScenario.Nodes.Count < 1
                ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                : new HashSet<string>(
                    GetAllNodes(treeScenario.Nodes[0])
                        .Where(node => node.Checked && node.ForeColor != SystemColors.GrayText)
                        .Select(node => node.Name),
                    StringComparer.OrdinalIgnoreCase);
            m_bInit = true;
            try
            {
                m_sScenario = AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario ?? string.Empty;
                ModelWrapper.PopulateTimeCombo(cmbTime, true);
                // PopulateTree returns before clearing when the service lists no scenarios, so the
                // old tree and its checks then stay as they were.
                PopulateTree();
                if (treeScenario.Nodes.Count > 0)
                {
                    foreach (var node in GetAllNodes(treeScenario.Nodes[0]))
                    {
                        if (node.ForeColor != SystemColors.GrayText && scenarioSelection.Contains(node.Name)) node.Checked = true;
                    }
                }
                // An active step outside the refilled list leaves whatever selection
                // PopulateTimeCombo made.
                if (activeTimeStep >= 0 && activeTimeStep < cmbTime.Items.Count)
                    cmbTime.SelectedIndex = activeTimeStep;
                // No selection gives -1, which Math.Max turns into step 0, so this assignment
                // never stores a negative step.
                m_nTimeStep = Math.Max(0, cmbTime.SelectedIndex);
                // Worst-case mode keeps the combo blank, so the index set above is cleared again
                // while m_nTimeStep keeps the step for later navigation.
                if (m_bWorstCase) ClearTimeSelectionForWorstCase();
                // Only results are refreshed: ReadOutput reloads the active scenario, points are
                // rebuilt at step 0 in worst case or at the current step otherwise, and the chart
                // is redrawn only if PopulateDataPoints succeeds.
                if (m_pProfileData != null)
                {
                    m_pProfileData.ReadOutput(m_sScenario);
                    m_pProfileData.TimeStep = m_bWorstCase ? 0 : m_nTimeStep;
                    if (m_pProfileData.PopulateDataPoints(m_nLinkOffset, m_bWorstCase, GetSelectedFields(cmbLinkLabelFld), (ProfileNodeLabelField)cmbNodeLabelFld.SelectedIndex))
                        RefreshChart(false, 0, 0);
                }
                NotifyWorkspacePresentationChanged();
            }
            finally
            {
                m_bInit = false;
            }
            return Task.CompletedTask;
        }

        void IGraphWorkspaceDocument.OnWorkspaceClosing() => ApplyCloseState();

        /// <summary>
        /// Snapshot of the current settings for the workspace to keep. TimeStep is null rather than
        /// 0 in worst-case mode or when the combo has no selection. Scenarios lists checked tree
        /// nodes except the grey current scenario, which PopulateTree checks on its own when the
        /// tree is rebuilt. Options are read back from the chart so styling made on it is included.
        /// </summary>
        public GraphInfo CaptureWorkspaceGraphInfo()
        {
            GraphInfo info = new GraphInfo { GraphType = GraphType.Profile, AssetType = (int)SewerAssetType.Conduit, AssetId = string.Empty };
            // Convert.ToString turns each list item into its ID; blank results are dropped.
            info.AssetList = lstAssets.Items.Cast<object>()
                .Select(item => Convert.ToString(item)).Where(id => !string.IsNullOrWhiteSpace(id)).ToList();
            info.StartNode = txtStartNode.Text;
            info.EndNode = txtEndNode.Text;
            info.NodeLabelFld = cmbNodeLabelFld.Text;
            info.LinkLabelFld = cmbLinkLabelFld.Text;
            info.DisplayHGL = chkHGL.Checked;
            info.WorstCase = m_bWorstCase;
            info.TimeStep = !m_bWorstCase && cmbTime.SelectedIndex >= 0 ? cmbTime.SelectedIndex : null;
            info.ApplySelection = chkApplySelection.Checked;
            info.Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions, false);
            info.Scenarios = treeScenario.Nodes.Count < 1 ? new List<string>() :
                GetAllNodes(treeScenario.Nodes[0]).Where(node => node.Checked && node.ForeColor != SystemColors.GrayText && !string.IsNullOrWhiteSpace(node.Name)).Select(node => node.Name).ToList();
            return info;
        }

        private void NotifyWorkspacePresentationChanged()
        {
            WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Joins the active scenario with every checked tree node, removing duplicates without
        /// regard to case. The grey current-scenario node is checked and carries the same name, so
        /// Distinct keeps it once; example: active "Base" with Base and S1 checked gives "Base,
        /// S1".
        /// </summary>
        private string GetWorkspaceScenarioCaption()
        {
            var labels = new List<string>();
            if (!string.IsNullOrWhiteSpace(m_sScenario)) labels.Add(m_sScenario);
            if (treeScenario.Nodes.Count > 0)
                labels.AddRange(GetAllNodes(treeScenario.Nodes[0])
                    .Where(node => node.Checked && !string.IsNullOrWhiteSpace(node.Name))
                    .Select(node => node.Name));
            return string.Join(", ", labels.Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Property-grid edits start RecalculateProfile fire-and-forget, so the grid event returns
        /// at once.
        /// </summary>
        private void DocWinProperty_PropertyGridValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            RecalculateProfile();
        }

        /// <summary>
        /// Restores a saved profile. Order matters: options and the active step are set,
        /// InitControlAsync fills the combos and tree and resets defaults such as Display HGL on
        /// and node label ID, and only then are the saved node boxes, label fields, flags and
        /// scenario checks written over those defaults. The saved links then replace lstAssets, the
        /// profile is built, output read, worst case applied, points, ground and defects filled and
        /// the chart drawn with an automatic range. False comes back when the registry, model or
        /// asset list is missing or points cannot be built.
        /// </summary>
        public async Task<bool> InitAsync(GraphInfo pGraphInfo)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            m_pGraphOptions = GraphOptionPersistence.Restore(pGraphInfo, pRegInfo);

            m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;
            int nTimeStep = ModelWrapper.GetActiveTimeStep();

            // m_bInit keeps the time-combo handler from redrawing while InitControlAsync refills
            // the combo.
            m_bInit = true;
            m_nTimeStep = nTimeStep;

            if (!await InitControlAsync()) return false;

            m_nFlowUnit = ModelWrapper.GetSWMMFlowUnit();
            m_nLinkOffset = ModelWrapper.GetSWMMLinkOffset();

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return false;

            List<string> pAssetList = pGraphInfo.AssetList;
            // A saved graph with no links cannot be drawn, so setup stops here with a warning.
            if (pAssetList == null || pAssetList.Count < 1)
            {
                ServiceModule.ShowMsg("No assets selected in the profile graph.", MessageCategory.Warning);
                return false;
            }

            txtStartNode.Text = pGraphInfo.StartNode;
            txtEndNode.Text = pGraphInfo.EndNode;

            // Selects the node label entry by caption; its SelectedIndex is later cast to
            // ProfileNodeLabelField, so the order of the captions added in InitControlAsync has to
            // match that enum.
            cmbNodeLabelFld.Text = pGraphInfo.NodeLabelFld;
            // The saved text comes from the control's Text, and SetSelectedFields trims each
            // comma-separated entry, so a value such as "ID, Flow" restores both items.
            SetSelectedFields(cmbLinkLabelFld, pGraphInfo.LinkLabelFld);
            chkHGL.Checked = pGraphInfo.DisplayHGL;
            chkApplySelection.Checked = pGraphInfo.ApplySelection;

            // Adds saved scenario checks on top of those already set: checked and grey nodes are
            // skipped, and names are matched against the saved list with exact case.
            if (pGraphInfo.Scenarios != null && pGraphInfo.Scenarios.Count > 0)
            {
                if (treeScenario.Nodes.Count > 0)
                {
                    List<TreeNode> pNodeList = GetAllNodes(treeScenario.Nodes[0]);
                    foreach (var item in pNodeList)
                    {
                        if (item.Checked == true) continue;

                        if (item.ForeColor == SystemColors.GrayText) continue;

                        string sItem = item.Name;
                        if (string.IsNullOrEmpty(sItem)) continue;

                        if (pGraphInfo.Scenarios.Contains(sItem))
                        {
                            item.Checked = true;
                        }
                    }
                }
            }

            lstAssets.Items.Clear();
            foreach (var item in pAssetList)
            {
                lstAssets.Items.Add(item);
            }

            // PopulateProfileData looks up every listed link and its end nodes and warns about the
            // first one missing; on failure nothing is drawn but setup still carries on below.
            // Dual-drainage partners are attached only when that option is on.
            if (PopulateProfileData(m_pGraphOptions.ShowProfileDualDrainage.Value))
            {
                if (m_pProfileData == null)
                {
                    ServiceModule.ShowMsg("Could not populate profile data.", MessageCategory.Warning);
                    return false;
                }

                // ReadOutput loads results for the active scenario and runs before
                // PopulateDataPoints here and in the other rebuild paths.
                m_pProfileData.ReadOutput(m_sScenario);
                // The saved worst-case flag is taken before points are built; worst case uses step
                // 0 with the combo cleared so no single time is shown.
                m_bWorstCase = pGraphInfo.WorstCase;
                m_pProfileData.TimeStep = m_bWorstCase ? 0 : m_nTimeStep;
                if (m_bWorstCase)
                {
                    m_pProfileData.TimeStep = 0;
                    ClearTimeSelectionForWorstCase();
                }
                // Link labels go in as the comma-joined captions from GetSelectedFields and node
                // labels as the enum cast of the combo index; a false result ends setup with
                // false.
                if (!m_pProfileData.PopulateDataPoints(m_nLinkOffset, m_bWorstCase, GetSelectedFields(cmbLinkLabelFld), (ProfileNodeLabelField)cmbNodeLabelFld.SelectedIndex))
                    return false;
                // Ground samples and defects are filled after the main points and before the first
                // draw.
                await m_pProfileData.PopulateGourndDataPointsAsync();
                m_pProfileData.PopulateLinkDefectDataPoints();

                RefreshChart(false, 0, 0);
            }

            m_bInit = false;
            NotifyWorkspacePresentationChanged();

            return true;
        }

        /// <summary>
        /// Opens a profile with no saved links: options are restored or defaulted, controls filled,
        /// previous data and series cleared and the node boxes taken from the optional GraphInfo.
        /// PopulateListAsync may still fill the list when the map holds a link selection. The
        /// try/finally clears m_bInit on every exit, including a false return from
        /// InitControlAsync.
        /// </summary>
        public async Task<bool> InitEmptyAsync(GraphInfo pGraphInfo = null)
        {
            m_bInit = true;
            try
            {
                m_pGraphOptions = GraphOptionPersistence.Restore(pGraphInfo, AssetService.GetInstance()?.AssetRegInfo);
                m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;
                m_nTimeStep = ModelWrapper.GetActiveTimeStep();
                if (!await InitControlAsync()) return false;
                m_nFlowUnit = ModelWrapper.GetSWMMFlowUnit();
                m_nLinkOffset = ModelWrapper.GetSWMMLinkOffset();
                m_pProfileData = null;
                lstAssets.Items.Clear();
                chart.Series.Clear();
                txtStartNode.Text = pGraphInfo?.StartNode ?? string.Empty;
                txtEndNode.Text = pGraphInfo?.EndNode ?? string.Empty;
                // Turns the current map link selection, if any, into an ordered chain and draws
                // it.
                await PopulateListAsync();
                Text = "Profile Graph";
                NotifyWorkspacePresentationChanged();
                return true;
            }
            finally
            {
                m_bInit = false;
            }
        }

        /// <summary>
        /// Fills the controls every setup path needs. It requires the asset registry, creates
        /// default options when none are set, refills the time combo, and enables Display HGL and
        /// the scenario tree only when there are time steps, since both draw results. It rebuilds
        /// both label lists and the scenario tree, and enables Apply to selection only when
        /// AssetModule reports a link selection. chkHGL is forced on here, so callers restoring
        /// saved values apply them afterwards.
        /// </summary>
        private async Task<bool> InitControlAsync()
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;
            if (m_pGraphOptions == null) m_pGraphOptions = GraphOptionInfo.FromSavedOrDefaults(null, pAssetReginfo);

            m_sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            PopulateTimeCombo(cmbTime);

            chkHGL.Checked = true;
            chkHGL.Enabled = cmbTime.Items.Count > 0;
            treeScenario.Enabled = cmbTime.Items.Count > 0;

            // These captions are what GetSelectedFields joins into the field string passed to
            // PopulateDataPoints and what SetSelectedFields matches saved text against, so
            // renaming one affects both the drawn labels and reopening saved graphs.
            cmbLinkLabelFld.Properties.Items.Clear();
            cmbLinkLabelFld.Properties.Items.Add("ID");
            cmbLinkLabelFld.Properties.Items.Add("d/D");
            cmbLinkLabelFld.Properties.Items.Add("q/Q");
            cmbLinkLabelFld.Properties.Items.Add("Flow");
            cmbLinkLabelFld.Properties.Items.Add("Depth");
            cmbLinkLabelFld.Properties.Items.Add("Slope");
            cmbLinkLabelFld.Properties.Items.Add("Diameter");
            cmbLinkLabelFld.Properties.Items.Add("Length");
            cmbLinkLabelFld.Properties.Items.Add("Roughness");
            cmbLinkLabelFld.Properties.Items.Add("Max d/D");
            cmbLinkLabelFld.Properties.Items.Add("Max q/Q");
            cmbLinkLabelFld.Properties.Items.Add("Max Flow");
            cmbLinkLabelFld.Properties.Items.Add("Max Depth");
            cmbLinkLabelFld.Properties.Items.Add("Max Capacity");
            cmbLinkLabelFld.Properties.Items.Add("Design Capacity");
            cmbLinkLabelFld.Properties.Items.Add("Remaining Design Capacity");
            cmbLinkLabelFld.Properties.Items.Add("Proposed Pipe Size");
            cmbLinkLabelFld.Properties.Items.Add("Peak Flow");
            cmbLinkLabelFld.Properties.Items.Add("Peak Depth");
            cmbLinkLabelFld.Properties.Items.Add("Peak d/D");
            cmbLinkLabelFld.Properties.Items.Add("Peak q/Q");

            // Index order matters: the selected index is cast to ProfileNodeLabelField, so the
            // blank entry is index 0 and the default ID is index 1. Setting it raises the change
            // handler, which does nothing until profile data exists.
            cmbNodeLabelFld.Items.Clear();
            cmbNodeLabelFld.Items.Add("");
            cmbNodeLabelFld.Items.Add("ID");
            cmbNodeLabelFld.Items.Add("Head");
            cmbNodeLabelFld.Items.Add("Depth");
            cmbNodeLabelFld.Items.Add("Worst Case Time");
            cmbNodeLabelFld.Items.Add("All");
            cmbNodeLabelFld.SelectedIndex = 1;

            PopulateTree();

            chkApplySelection.Enabled = await AssetModule.HasSelectionAsync(AssetIDType.Link);

            return true;
        }

        private void PopulateTimeCombo(ToolStripComboBox cmbTime)
        {
            ModelWrapper.PopulateTimeCombo(cmbTime, true);
        }

        /// <summary>
        /// Index -1 makes cmbTime_SelectedIndexChanged return at its negative-index guard, so
        /// clearing neither redraws nor switches off worst-case mode.
        /// </summary>
        private void ClearTimeSelectionForWorstCase()
        {
            cmbTime.SelectedIndex = -1;
            cmbTime.Text = string.Empty;
        }

        /// <summary>
        /// Falls back to m_nTimeStep when worst case has blanked the combo, so stepping resumes
        /// from the last step shown; example: worst case entered from step 12, Forward then selects
        /// 13.
        /// </summary>
        private int GetTimeStepForNavigation()
        {
            return cmbTime.SelectedIndex >= 0 ? cmbTime.SelectedIndex : m_nTimeStep;
        }

        /// <summary>
        /// Builds the checkbox tree: a synthetic Base root, then children matched by parent name
        /// ignoring case. The active scenario is grey, pre-checked and suffixed "(Current)";
        /// BeforeCheck and BeforeSelect refuse grey nodes, and RefreshChart skips them because the
        /// current scenario's HGL comes from the main profile data. Scenarios whose chain of
        /// parents does not lead back to Base do not appear.
        /// </summary>
        private void PopulateTree()
        {
            var pList = AssetService.GetInstance().GetScenarioInfos();
            if (pList == null || pList.Count < 1) return;
            string sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            treeScenario.Nodes.Clear();
            treeScenario.CheckBoxes = true;
            TreeNode sBaseNode = new TreeNode();
            sBaseNode.Name = "Base"; sBaseNode.Text = "Base";
            // Base counts as active when the active name is empty or equals BASE in any case.
            if (string.IsNullOrEmpty(sActiveScenario) || sActiveScenario.ToUpper() == "BASE")
            {
                sBaseNode.ForeColor = SystemColors.GrayText;
                sBaseNode.Checked = true;
                sBaseNode.Text = "Base (Current)";
            }
            treeScenario.Nodes.Add(sBaseNode);

            List<ScenarioInfo> pList1 = pList.Where(p => p.Parenent.ToUpper() == "BASE").ToList();
            // With no children of Base the tree holds only the root and is left unexpanded.
            if (pList1.Count < 1) return;
            AddBranchNodes(pList, pList1, sBaseNode, sActiveScenario);

            treeScenario.ExpandAll();
        }

        /// <summary>
        /// Adds each named scenario under pParentNode and recurses into scenarios whose parent
        /// equals that name, ignoring case. Entries with an empty name are skipped, and with them
        /// any scenarios that name them as parent.
        /// </summary>
        private void AddBranchNodes(List<ScenarioInfo> pAllScenarios, List<ScenarioInfo> pList, TreeNode pParentNode, string sActiveScenario)
        {
            foreach (ScenarioInfo item in pList)
            {
                string? sName = item.Name;
                if (string.IsNullOrEmpty(sName)) continue;

                TreeNode newNode = new TreeNode();
                newNode.Name = sName; newNode.Text = sName;
                if (!string.IsNullOrEmpty(sActiveScenario) && sName.ToUpper() == sActiveScenario.ToUpper())
                {
                    newNode.ForeColor = SystemColors.GrayText;
                    newNode.Checked = true;
                    newNode.Text = sName + " (Current)";
                }
                pParentNode.Nodes.Add(newNode);

                List<ScenarioInfo> pList1 = pAllScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();
                if (pList1 == null || pList1.Count < 1) continue;
                AddBranchNodes(pAllScenarios, pList1, newNode, sActiveScenario);
            }
        }

        /// <summary>
        /// Starts a profile from the current map link selection at the given step; the list stays
        /// empty when nothing usable is selected.
        /// </summary>
        public async Task<bool> InitAsync(int nTimeStep)
        {
            m_bInit = true;
            m_nTimeStep = nTimeStep;

            if (!await InitControlAsync()) return false;

            m_nFlowUnit = ModelWrapper.GetSWMMFlowUnit();
            m_nLinkOffset = ModelWrapper.GetSWMMLinkOffset();
            await PopulateListAsync();
            Text = "Profile Graph";
            m_bInit = false;
            NotifyWorkspacePresentationChanged();
            return true;
        }

        /// <summary>
        /// Depth-first list with the root first and each child followed by its own subtree;
        /// example: Base with S1 (child S1a) and S2 gives Base, S1, S1a, S2.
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
        /// Builds HGL points for another scenario along the same nodes. Each point copies distance,
        /// ID, type and coordinates and reads that node's whole time series from the scenario's
        /// output, taking Head at nTimeStep or the largest Head over all steps in worst case. Nodes
        /// without a long enough series are skipped, so the line may join fewer nodes than the
        /// profile has. RefreshChart calls this once per checked scenario on every redraw, reading
        /// one series per node each time.
        /// </summary>
        private List<NodeDataPoint> GetDatapoints(string sScenario, List<NodeDataPoint> pNodeData, int nTimeStep, bool bWorstCase)
        {
            List<NodeDataPoint> pResultData = new List<NodeDataPoint>();

            foreach (NodeDataPoint item in pNodeData)
            {
                NodeDataPoint pDataPoint = new NodeDataPoint();
                pDataPoint.AssetId = item.AssetId;
                pDataPoint.AssetType = item.AssetType;
                pDataPoint.Distance = item.Distance;
                pDataPoint.X = item.X;
                pDataPoint.Y = item.Y;

                List<Dictionary<string, float>> tsData = AssetModule.ReadOutputTSData(sScenario, item.AssetType, item.AssetId, 0, 0, false, 0);

                // The length check applies in worst case too; example: a series of 10 entries with
                // nTimeStep 10 is skipped, and step 9 is the last usable one.
                if (tsData == null || tsData.Count < 1 || tsData.Count <= nTimeStep) continue;

                if (bWorstCase) pDataPoint.Head = tsData.Max(p => p["Head"]);
                else pDataPoint.Head = tsData[nTimeStep]["Head"];

                pResultData.Add(pDataPoint);
            }

            return pResultData;
        }

        /// <summary>
        /// Linear interpolation of HGL head at any horizontal distance along the profile.
        /// Assumes the list is sorted by Distance ascending.
        /// </summary>
        private double InterpolateHead(List<NodeDataPoint> sorted, double targetDistance)
        {
            // Clamps outside the first and last points, otherwise interpolates between the last
            // point at or before and the first point at or after the distance. Example: heads 100
            // at 0 and 98 at 50; distance 20 gives t = 0.4 and 100 - 0.4 × 2 = 99.2. A distance
            // landing on a point makes both lookups return it, and the near-zero gap check returns
            // its head without dividing.
            if (targetDistance <= sorted.First().Distance) return sorted.First().Head;
            if (targetDistance >= sorted.Last().Distance) return sorted.Last().Head;

            NodeDataPoint p0 = sorted.Last(p => p.Distance <= targetDistance);
            NodeDataPoint p1 = sorted.First(p => p.Distance >= targetDistance);

            if (Math.Abs(p1.Distance - p0.Distance) < 0.001) return p1.Head;

            double t = (targetDistance - p0.Distance) / (p1.Distance - p0.Distance);
            return p0.Head + t * (p1.Head - p0.Head);
        }

        /// <summary>
        /// Surface water over sampled ground. Null with fewer than two head points or when no
        /// node's head rises above that node's own ground elevation, so a band appears only when
        /// some node floods. Each ground sample gives a band from ground up to the interpolated
        /// head where the head is higher, else zero height; example: ground 100.0 and interpolated
        /// head 100.6 give upper 100.6. RefreshChart plots only the upper value.
        /// </summary>
        private List<SurfaceWaterDataPoint> GetSurfeceDataPoints(List<GroundPoint> pGroundPts, List<NodeDataPoint> pHeadPts)
        {
            if (pGroundPts == null || pHeadPts == null || pHeadPts.Count < 2) return null;

            if (!pHeadPts.Any(p => p.Head > p.GroundElevation)) return null;

            List<SurfaceWaterDataPoint> pResultPts = new List<SurfaceWaterDataPoint>();

            // InterpolateHead expects ascending distance, so the heads are sorted once here.
            var sorted = pHeadPts.OrderBy(p => p.Distance).ToList();

            foreach (GroundPoint gp in pGroundPts)
            {
                SurfaceWaterDataPoint pDataPt = new SurfaceWaterDataPoint();
                pDataPt.Distance = gp.Distance;
                pDataPt.LowerElevation = gp.Elevation;
                pDataPt.UpperElevation = gp.Elevation;

                double headAtDist = InterpolateHead(sorted, gp.Distance);
                if (headAtDist > gp.Elevation)
                    pDataPt.UpperElevation = headAtDist;

                pResultPts.Add(pDataPt);
            }

            return pResultPts;
        }

        /// <summary>
        /// Surface water derived directly from node HGL values vs. each node's own GroundElevation.
        /// </summary>
        private List<SurfaceWaterDataPoint> GetSurfeceDataPoints(List<NodeDataPoint> pHeadPts)
        {
            // Same gate as the ground-sampled version, with one point per node raised from rim to
            // head where the head is higher; example: rim 52.0 with head 52.4 gives 52.4, with
            // head 51.0 stays 52.0.
            if (pHeadPts == null || pHeadPts.Count < 2) return null;

            if (!pHeadPts.Any(p => p.Head > p.GroundElevation)) return null;

            List<SurfaceWaterDataPoint> pResultPts = new List<SurfaceWaterDataPoint>();

            foreach (NodeDataPoint np in pHeadPts)
            {
                SurfaceWaterDataPoint pDataPt = new SurfaceWaterDataPoint();
                pDataPt.Distance = np.Distance;
                pDataPt.LowerElevation = np.GroundElevation;
                pDataPt.UpperElevation = np.GroundElevation;

                if (np.Head > np.GroundElevation)
                    pDataPt.UpperElevation = np.Head;

                pResultPts.Add(pDataPt);
            }

            return pResultPts;
        }

        /// <summary>
        /// Draws the path: ground (sampled or at the node rims), node inverts, conduit bottoms and
        /// crowns, the water in the conduits, the HGL of the current scenario and of each other
        /// checked scenario when HGL is shown, surface water, defects and labels as the options
        /// say. The range given is applied to the value axis; otherwise the axis fits the data.
        /// </summary>
        private void RefreshChart(bool bSetRange, double rMax, double rMin)
        {
            // All series go, selection overlays included; the overlay list still holds them, and
            // RefreshProfileSelection at the end checks membership before removing and disposing
            // them, then builds them again.
            chart.Series.Clear();
            // Without node points the chart stays empty and no axis or selection work is done.
            if (m_pProfileData == null || m_pProfileData.NodePoints == null || m_pProfileData.NodePoints.Count < 1) return;
            GraphOptionInfo pOptions = m_pGraphOptions ?? new GraphOptionInfo();
            // Sampled ground is drawn only when the option is on and samples exist; otherwise the
            // node rims serve as the ground line.
            bool bGround = pOptions.ShowProfileGround == true && m_pProfileData.GroundPoints != null && m_pProfileData.GroundPoints.Count > 0;

            if (bGround) AddProfileSeries("Ground", m_pProfileData.GroundPoints, "Elevation", Color.SaddleBrown);
            // With sampled ground present the rim line is named Rim so the two lines keep distinct
            // names.
            AddProfileSeries(bGround ? "Rim" : "Ground", m_pProfileData.NodePoints, "GroundElevation", Color.Sienna);
            AddProfileSeries("Invert", m_pProfileData.NodePoints, "InvertElevation", Color.Gray);
            // Conduit bottom and top come from the link points, which the profile-selection code
            // reads in pairs, one pair per link.
            AddProfileSeries("Conduit Bottom", m_pProfileData.LinkPoints, "ConduitLowerElevation", Color.Black);
            AddProfileSeries("Conduit Top", m_pProfileData.LinkPoints, "ConduitUpperElevation", Color.Black);
            if (pOptions.ShowProfileDualDrainage == true && m_pProfileData.DualDrainagePoints != null && m_pProfileData.DualDrainagePoints.Count > 0)
            {
                AddProfileSeries("Dual Drainage Bottom", m_pProfileData.DualDrainagePoints, "ConduitLowerElevation", Color.DarkGray);
                AddProfileSeries("Dual Drainage Top", m_pProfileData.DualDrainagePoints, "ConduitUpperElevation", Color.DarkGray);
            }

            // Every result line hangs on Display HGL: conduit water level when enabled, the
            // current scenario's HGL from the main node points, one HGL per other checked
            // scenario, and surface water.
            if (chkHGL.Checked)
            {
                if (pOptions.ShowProfileHglWaterDepth == true)
                    AddProfileSeries("Water Level", m_pProfileData.LinkPoints, "ConduitWaterElevation", Color.DodgerBlue);
                AddProfileSeries("HGL " + m_sScenario, m_pProfileData.NodePoints, "Head", Color.Blue);
                if (treeScenario.Nodes.Count > 0)
                {
                    // Colours cycle by series added, so a seventh scenario line reuses red (6 % 6
                    // = 0). The counter advances only when a series is added, so a scenario with
                    // no points does not use up a colour.
                    Color[] pColors = { Color.Red, Color.Green, Color.Orange, Color.Purple, Color.Teal, Color.Magenta };
                    int nColor = 0;
                    // Grey nodes are skipped because the current scenario's HGL is already drawn
                    // from m_pProfileData.
                    foreach (TreeNode node in GetAllNodes(treeScenario.Nodes[0]).Where(p => p.Checked && p.ForeColor != SystemColors.GrayText && !string.IsNullOrEmpty(p.Name)))
                    {
                        // In worst case the stored step is passed but not used, since
                        // GetDatapoints then takes the maximum head.
                        List<NodeDataPoint> pHeads = GetDatapoints(node.Name, m_pProfileData.NodePoints, m_nTimeStep, m_bWorstCase);
                        if (pHeads.Count > 0) AddProfileSeries("HGL " + node.Name, pHeads, "Head", pColors[nColor++ % pColors.Length]);
                    }
                }
                if (pOptions.ShowProfileSurfaceWater == true)
                {
                    // Uses sampled ground when it is drawn, else node rims; null means no node
                    // floods and no series is added.
                    List<SurfaceWaterDataPoint> pSurface = bGround ? GetSurfeceDataPoints(m_pProfileData.GroundPoints, m_pProfileData.NodePoints) : GetSurfeceDataPoints(m_pProfileData.NodePoints);
                    if (pSurface != null) AddProfileSeries("Surface Water", pSurface, "UpperElevation", Color.Cyan);
                }
            }

            if (pOptions.ShowProfileDefects == true && m_pProfileData.DefectPoints != null && m_pProfileData.DefectPoints.Count > 0)
            {
                Series pDefects = AddProfileSeries("Defects", m_pProfileData.DefectPoints, "Elevation", Color.Red, ViewType.Point);
                if (pOptions.LabelProfileDefects == true)
                {
                    pDefects.LabelsVisibility = DevExpress.Utils.DefaultBoolean.True;
                    // {Defect} and {Label} name properties of the bound point objects.
                    pDefects.Label.TextPattern = "{Defect}";
                }
            }
            // The label series is drawn only if at least one node has label text, sits on the rim
            // line and stays out of the legend.
            if (m_pProfileData.NodePoints.Any(p => !string.IsNullOrEmpty(p.Label)))
            {
                Series pNodeLabels = AddProfileSeries("Node Labels", m_pProfileData.NodePoints, "GroundElevation", Color.Sienna, ViewType.Point);
                pNodeLabels.LabelsVisibility = DevExpress.Utils.DefaultBoolean.True;
                pNodeLabels.Label.TextPattern = "{Label}";
                pNodeLabels.ShowInLegend = false;
            }
            if (m_pProfileData.LinkLabelPoints != null && m_pProfileData.LinkLabelPoints.Count > 0)
            {
                Series pLinkLabels = AddProfileSeries("Link Labels", m_pProfileData.LinkLabelPoints, "Elevation", Color.Black, ViewType.Point);
                pLinkLabels.LabelsVisibility = DevExpress.Utils.DefaultBoolean.True;
                pLinkLabels.Label.TextPattern = "{Label}";
                pLinkLabels.ShowInLegend = false;
            }

            XYDiagram pXYDiag = (XYDiagram)chart.Diagram;
            if (pXYDiag == null) return;
            pXYDiag.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pXYDiag.AxisX.Title.Text = "Distance";
            pXYDiag.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pXYDiag.AxisY.Title.Text = "Elevation";
            pXYDiag.AxisY.WholeRange.AlwaysShowZeroLevel = chkShowZero.Checked;
            // An explicit range also zeroes the side margins through SetMaxMinRange; otherwise the
            // value axis fits the data.
            if (bSetRange)
                SetMaxMinRange(rMax, rMin);
            else
                pXYDiag.AxisY.WholeRange.Auto = true;
            // Overlays go back on top of the rebuilt series, and selected assets no longer in the
            // profile are dropped from the selection.
            RefreshProfileSelection();
        }

        /// <summary>
        /// Binds a list to a new series: the argument comes from each item's Distance property and
        /// the single value from the property named by sValueMember, so every data source passed
        /// here needs both. The series is added before it is configured and returned so callers can
        /// switch on labels.
        /// </summary>
        private Series AddProfileSeries(string sName, object pDataSource, string sValueMember, Color pColor, ViewType nViewType = ViewType.Line)
        {
            Series pSeries = new Series(sName, nViewType);
            pSeries.DataSource = pDataSource;
            chart.Series.Add(pSeries);
            pSeries.ArgumentScaleType = ScaleType.Numerical;
            pSeries.ArgumentDataMember = "Distance";
            pSeries.ValueScaleType = ScaleType.Numerical;
            pSeries.ValueDataMembers.AddRange(new string[] { sValueMember });
            pSeries.View.Color = pColor;
            return pSeries;
        }

        private void chartResults_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            GraphOptions();
        }

        /// <summary>
        /// Looks up the listed link's type in LinkData, so nothing happens until the profile has
        /// been built. The feature is selected with the third argument true, unlike the
        /// list-selection handler, and its attributes are loaded into the property window.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;
            string sID = lstAssets.SelectedItem.ToString();

            if (string.IsNullOrEmpty(sID))
            {
                ServiceModule.ShowMsg("Asset ID is empty.", MessageCategory.Warning);
                return;
            }

            if (m_pProfileData == null || m_pProfileData.LinkData == null) return;

            LinkProfileData pItem = m_pProfileData.LinkData.FirstOrDefault(p => p.AssetId == sID);
            if (pItem == null) return;

            Feature pFeature = await AssetModule.SelectAssetByID(pItem.AssetType, sID, true, true);
            if (pFeature != null)
            {
                await DocWinProperty.Instance.ReadAssetData(pItem.AssetType, sID, pFeature, AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(0).LayerName);
            }
        }

        /// <summary>
        /// Redraws so AlwaysShowZeroLevel picks up the checkbox state.
        /// </summary>
        private void chkShowZero_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart(false, 0, 0);
            NotifyWorkspacePresentationChanged();
        }

        /// <summary>
        /// Edits options in frmAssetGraphOptions, then does only the work the changes need. The
        /// dialog gets options read back from the chart plus the current value-axis range rounded
        /// to two decimals and the grid interval. On OK the edited copy becomes m_pGraphOptions;
        /// ground reloads when its flag or elevation layer changes, defects reload only when now
        /// shown, water depth or dual drainage changes rebuild the profile, and an absolute-values
        /// change redraws with the dialog's range; otherwise the range is applied directly and the
        /// chart redrawn if ground, defects or surface water changed.
        /// </summary>
        private async void GraphOptions()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (m_pGraphOptions == null) m_pGraphOptions = GraphOptionInfo.FromSavedOrDefaults(null, pRegInfo);

            // The copy keeps the old values for the comparisons below.
            GraphOptionInfo previousOptions = m_pGraphOptions.Copy();
            XYDiagram diagram = (XYDiagram)chart.Diagram;
            GraphOptionInfo pGraphInfo = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions, false);
            if (diagram != null)
            {
                pGraphInfo.Max = (double)diagram.AxisY.WholeRange.MaxValue;
                pGraphInfo.Max = Math.Round(pGraphInfo.Max, 2);

                pGraphInfo.Min = (double)diagram.AxisY.WholeRange.MinValue;
                pGraphInfo.Min = Math.Round(pGraphInfo.Min, 2);

                // 0 stands for automatic grid spacing here.
                pGraphInfo.Interval = diagram.AxisY.NumericScaleOptions.AutoGrid ? 0 : diagram.AxisY.NumericScaleOptions.GridSpacing;
            }

            frmAssetGraphOptions frm = new frmAssetGraphOptions();
            if (!frm.Init(pGraphInfo, m_bAbsoluteValue, true)) return;
            frm.ShowDialog(this);
            if (!frm.m_bOK) return;

            m_pGraphOptions = pGraphInfo.Copy();
            m_bAbsoluteValue = (bool)m_pGraphOptions.AbsoluteValues;
            // Without a profile the options are only stored for the next build.
            if (m_pProfileData == null)
            {
                NotifyWorkspacePresentationChanged();
                return;
            }
            m_pProfileData.Options = m_pGraphOptions;

            // Ground samples depend on the show flag and the elevation layer, so a change to
            // either reloads them.
            bool bRoundChanged = previousOptions.ShowProfileGround != m_pGraphOptions.ShowProfileGround ||
                previousOptions.ElevationLayer != m_pGraphOptions.ElevationLayer;
            if (bRoundChanged)
            {
                await m_pProfileData.PopulateGourndDataPointsAsync();
            }

            bool bDefectChanged = previousOptions.ShowProfileDefects != m_pGraphOptions.ShowProfileDefects ||
                previousOptions.LabelProfileDefects != m_pGraphOptions.LabelProfileDefects;
            // Turning defects off does not clear the points; RefreshChart leaves them out by
            // checking the flag.
            if (bDefectChanged && (bool)m_pGraphOptions.ShowProfileDefects)
            {
                m_pProfileData.PopulateLinkDefectDataPoints();
            }
            
            bool bSurfaceWaterChanged = previousOptions.ShowProfileSurfaceWater != m_pGraphOptions.ShowProfileSurfaceWater;

            // These two changes go through a full rebuild from the link list.
            bool bRecalcualte = previousOptions.ShowProfileHglWaterDepth != m_pGraphOptions.ShowProfileHglWaterDepth ||
                previousOptions.ShowProfileDualDrainage != m_pGraphOptions.ShowProfileDualDrainage;
            if (bRecalcualte)
            {
                RecalculateProfile();
            }

            if (previousOptions.AbsoluteValues != m_pGraphOptions.AbsoluteValues)
            { 
                RefreshChart(true, pGraphInfo.Max, pGraphInfo.Min);
            }
            else
            {
                if (diagram != null)
                {
                    // Applies the dialog's range to the existing axis without rebuilding series.
                    diagram.AxisY.WholeRange.MaxValue = pGraphInfo.Max;
                    diagram.AxisY.WholeRange.MinValue = pGraphInfo.Min;
                }

                if (bRoundChanged || bDefectChanged || bSurfaceWaterChanged) RefreshChart(false, 0, 0);
            }
            NotifyWorkspacePresentationChanged();
        }

        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;

            GraphOptions();
        }

        /// <summary>
        /// Zero side margins make the axis stop exactly at the given bounds.
        /// </summary>
        private void SetMaxMinRange(double rMax, double rMin)
        {
            XYDiagram diagram = (XYDiagram)chart.Diagram;
            if (diagram == null) return;

            diagram.AxisY.WholeRange.MaxValue = rMax;
            diagram.AxisY.WholeRange.MinValue = rMin;
            diagram.AxisY.WholeRange.SideMarginsValue = 0;
        }

        /// <summary>
        /// Turns the map's link selection into a chain. Each selected ID is resolved through
        /// FindLink in ordinal order, so warnings come out in a fixed order, and any unknown ID
        /// stops the method. SWMMProfileSelection.TryOrder must arrange the links into one
        /// unbranched, connected, open path with start and end nodes, or a warning is shown. On
        /// success the list and node boxes are replaced and the profile rebuilt; an empty selection
        /// leaves everything as it was.
        /// </summary>
        private async Task PopulateListAsync()
        {
            HashSet<string> selection = await ModelWrapper.GetLinkSelectionIDSet();
            if (selection == null || selection.Count == 0) return;

            SWMMModelInfo model = ModelService.GetInstance().SWMMModelInfo;
            if (model == null) return;

            var links = new List<(string Id, string From, string To)>();
            foreach (string id in selection.OrderBy(value => value, StringComparer.Ordinal))
            {
                int assetType = 0; string assetId = string.Empty; string from = string.Empty; string to = string.Empty;
                if (!model.FindLink(id, ref assetType, ref assetId, ref from, ref to))
                {
                    ServiceModule.ShowMsg($"Could not find selected link {id} in digital twin.", MessageCategory.Warning);
                    return;
                }
                // The model's own ID from FindLink is stored, not the selection string.
                links.Add((assetId, from, to));
            }
            if (!SWMMProfileSelection.TryOrder(links, out List<string> ordered, out string start, out string end))
            {
                ServiceModule.ShowMsg("Select a single continuous path of links without branches, disconnected links, or closed loops to generate a profile.", MessageCategory.Warning);
                return;
            }

            lstAssets.Items.Clear();
            foreach (string id in ordered) lstAssets.Items.Add(id);
            txtStartNode.Text = start;
            txtEndNode.Text = end;

            await RecalculateProfileAsync();
        }

        /// <summary>
        /// ItemCheck fires before the new state is committed, so the redraw is posted with
        /// BeginInvoke to run afterwards; it is skipped during setup.
        /// </summary>
        private void lstAssets_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_bInit == true) return;

            BeginInvoke(new MethodInvoker(delegate ()
            {
                RefreshChart(false, 0, 0);
            }));
        }

        private void btnReport_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Redraws for a picked time step. It returns during setup, with fewer than two steps, and
        /// for index -1, which ClearTimeSelectionForWorstCase produces. Picking a step leaves
        /// worst-case mode before the null check, so the flag resets even without a profile. Output
        /// is not read again here: points are rebuilt from what the last ReadOutput loaded.
        /// </summary>
        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit == true) return;
            if (cmbTime.Items.Count < 2) return;
            if (cmbTime.SelectedIndex < 0) return;
            m_bWorstCase = false;

            m_nTimeStep = cmbTime.SelectedIndex;
            if (m_pProfileData == null) return;
            m_pProfileData.TimeStep = m_nTimeStep;

            if (!m_pProfileData.PopulateDataPoints(m_nLinkOffset, false, GetSelectedFields(cmbLinkLabelFld), (ProfileNodeLabelField)cmbNodeLabelFld.SelectedIndex)) return;
            RefreshChart(false, 0, 0);
            NotifyWorkspacePresentationChanged();
        }

        private void btnMoveUp_Click(object sender, EventArgs e)
        {
            RefreshChart(false, 0, 0);
        }

        private void btnMoveDown_Click(object sender, EventArgs e)
        {
            RefreshChart(false, 0, 0);
        }

        /// <summary>
        /// Plays steps backwards on the UI thread: each pass waits 200 ms, selects the previous
        /// index, whose change handler redraws, and pumps messages with DoEvents so a Stop click
        /// can set m_bStop and the chart can repaint. m_bStop is cleared first so an earlier Stop
        /// does not end this run. Example: starting at step 5 it selects 4, 3, 2, 1, 0 and ends.
        /// Exceptions end the playback silently.
        /// </summary>
        private void btnAutoBackward_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                if (cmbTime.Items.Count < 1) return;

                int nIndex = GetTimeStepForNavigation();
                if (nIndex <= 0) return;

                while (nIndex > 0)
                {
                    if (m_bStop == true) break;
                    Thread.Sleep(200);
                    nIndex--;
                    cmbTime.SelectedIndex = nIndex;
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// One step back from the selected step, or from m_nTimeStep while worst case has blanked
        /// the combo; nothing happens at step 0.
        /// </summary>
        private void btnBackward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;

            int nIndex = GetTimeStepForNavigation();
            if (nIndex <= 0) return;

            cmbTime.SelectedIndex = nIndex - 1;
        }

        private void btnForward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;

            int nIndex = GetTimeStepForNavigation();
            if (nIndex >= cmbTime.Items.Count - 1) return;

            cmbTime.SelectedIndex = nIndex + 1;
        }

        /// <summary>
        /// Mirror of auto backward up to the last index, 200 ms apart, pumping messages so Stop is
        /// seen; example: 10 steps starting at 7 selects 8 and 9.
        /// </summary>
        private void btnAutoForward_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                if (cmbTime.Items.Count < 1) return;

                int nIndex = GetTimeStepForNavigation();
                if (nIndex >= cmbTime.Items.Count - 1) return;

                while (nIndex < cmbTime.Items.Count - 1)
                {
                    if (m_bStop == true) break;
                    Thread.Sleep(200);
                    nIndex++;
                    cmbTime.SelectedIndex = nIndex;
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Read by both playback loops between steps; the step already shown stays.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            m_bStop = true;
        }

        /// <summary>
        /// Jumps to the time the first link's upstream node reached its maximum depth, as recorded
        /// by PopulateProfileData; it returns unless SelectComboTime reports success and an index
        /// is selected. The text is set to that entry because worst case had blanked it. If worst
        /// case was on and is still on afterwards, the change handler did not leave it, so the
        /// handler is called directly to redraw at the chosen step.
        /// </summary>
        private void btnMaxDepthTime_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(m_sMaxDepthTime)) return;
            bool bWorstCase = m_bWorstCase;
            if (!WinControl.SelectComboTime(cmbTime, m_sMaxDepthTime) || cmbTime.SelectedIndex < 0) return;
            cmbTime.Text = cmbTime.SelectedItem?.ToString() ?? m_sMaxDepthTime;
            if (bWorstCase && m_bWorstCase) cmbTime_SelectedIndexChanged(cmbTime, EventArgs.Empty);
        }

        /// <summary>
        /// Needs a profile and at least two time steps. Points are rebuilt with worst case on at
        /// step 0, and only when that succeeds does the form switch into worst-case mode, blank the
        /// combo and redraw, so a failed build leaves the flag and chart as they were.
        /// </summary>
        private void btnWorstCase_Click(object sender, EventArgs e)
        {
            if (m_bInit == true) return;
            if (cmbTime.Items.Count < 2) return;

            if (m_pProfileData == null) return;
            m_pProfileData.TimeStep = 0;
            if (!m_pProfileData.PopulateDataPoints(m_nLinkOffset, true, GetSelectedFields(cmbLinkLabelFld), (ProfileNodeLabelField)cmbNodeLabelFld.SelectedIndex)) return;

            m_bWorstCase = true;
            ClearTimeSelectionForWorstCase();
            RefreshChart(false, 0, 0);
            NotifyWorkspacePresentationChanged();
        }

        /// <summary>
        /// Callback for a link picked on the map. Nodes (per the registry), empty IDs and links
        /// already listed are ignored. With two or more links, a link connected to the first goes
        /// to the front and one connected only to the last goes to the end; an unconnected link can
        /// replace the list after a Yes. With zero or one link there is no connection check and the
        /// link is appended. Example: [C1, C2, C3] and a pick connected to C1 gives [pick, C1, C2,
        /// C3].
        /// </summary>
        private void AfterAssetSelected(int nAssetType, string sAssetID)
        {
            string sID = sAssetID;

            if (string.IsNullOrEmpty(sID)) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo != null)
            {
                if (pRegInfo.IsNode(nAssetType, false)) return;
            }

            for (int n = 0; n < lstAssets.Items.Count; n++)
            {
                if ((string)lstAssets.Items[n] == sID)
                {
                    ServiceModule.ShowMsg("Link " + sAssetID + " has been selected.", MessageCategory.Warning);
                    return;
                }
            }

            bool bUpstream = false;
            bool bConnected = false;
            if (lstAssets.Items.Count > 1)
            {
                string sUpstreamLink = (string)lstAssets.Items[0];
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo != null)
                {
                    bUpstream = pModelInfo.IsConnected(sUpstreamLink, sID);
                    bConnected = bUpstream;

                    if (!bConnected)
                    {
                        string sDownstreamLink = (string)lstAssets.Items[lstAssets.Items.Count - 1];
                        bConnected = pModelInfo.IsConnected(sDownstreamLink, sID);
                    }
                }

                if (!bConnected)
                {
                    // No and Cancel both leave the profile unchanged.
                    DialogResult ret = MessageBox.Show(this, "Link " + sID + " is not connected to the current profile. Would you like to create a new profile?", "Profile", MessageBoxButtons.YesNoCancel);
                    if (ret != DialogResult.Yes) return;
                    lstAssets.Items.Clear();
                    lstAssets.Items.Add(sID);
                    RecalculateProfile();
                    return;
                }
            }

            if (bUpstream) lstAssets.Items.Insert(0, sID);
            else lstAssets.Items.Add(sID);
            RecalculateProfile();
        }

        /// <summary>
        /// The coordinator is acquired first and released in finally, even when the pick is
        /// cancelled or fails. GraphWorkspaceService runs the pick and hands the chosen asset to
        /// AfterAssetSelected.
        /// </summary>
        private async void btnSelectLink_Click(object sender, EventArgs e)
        {
            if (!TryAcquireSelection()) return;

            ServiceModule.ShowMsg("Please select a link.", MessageCategory.Warning);

            try
            {
                await GraphWorkspaceService.SelectOneAssetWithWorkspaceHiddenAsync(this, AssetIDType.Link, AfterAssetSelected);
            }
            finally
            {
                GraphWorkspaceService.SelectionCoordinator.Release(this);
            }
        }

        /// <summary>
        /// Builds a new SWMMAssetProfileData from lstAssets in list order. For each link the link
        /// record and both end nodes are looked up; a missing link, endpoint ID or node shows a
        /// warning and returns false, and m_pProfileData is only replaced at the end, so a failure
        /// keeps the old profile. Nodes are added once by ID; example: C1 (J1→J2) and C2 (J2→J3)
        /// give nodes J1, J2, J3. With dual drainage on, each link may also get a parallel active
        /// conduit.
        /// </summary>
        private bool PopulateProfileData(bool bShowDualDrainage)
        {
            // Cleared first so a failed build does not keep the previous chain's maximum-depth
            // time.
            m_sMaxDepthTime = "";

            if (lstAssets.Items.Count < 1) return false;
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return false;

            SWMMAssetProfileData pData = new SWMMAssetProfileData();
            pData.Options = m_pGraphOptions;
            pData.NodeData = new List<NodeProfileData>();
            pData.LinkData = new List<LinkProfileData>();

            bool bUp = true;
            foreach (var item in lstAssets.Items)
            {
                string sLinkID = (string)item;
                LinkProfileData? pLinkData = GetLinkProfile(sLinkID, pModelInfo);
                if (pLinkData == null)
                {
                    ServiceModule.ShowMsg("Could not find link " + sLinkID + " in digital twin.", MessageCategory.Warning);
                    return false;
                }

                string sFromId = pLinkData.FromId;
                if (string.IsNullOrEmpty(sFromId))
                {
                    ServiceModule.ShowMsg("The upstream node of link " + sLinkID + " is missing.", MessageCategory.Warning);
                    return false;
                }

                NodeProfileData? pFromDta = GetNodeProfileData(sFromId, pModelInfo);
                if (pFromDta == null)
                {
                    ServiceModule.ShowMsg("Could not find node " + sFromId + " in digital twin.", MessageCategory.Warning);
                    return false;
                }

                // Only the first link's upstream node sets the jump target for
                // btnMaxDepthTime_Click.
                if (bUp) { m_sMaxDepthTime = GetNodeMaxDepthTime(sFromId, pModelInfo); }
                bUp = false;

                string sToId = pLinkData.ToId;
                if (string.IsNullOrEmpty(sToId))
                {
                    ServiceModule.ShowMsg("The downstream node of link " + sLinkID + " is missing.", MessageCategory.Warning);
                    return false;
                }

                NodeProfileData? pToDta = GetNodeProfileData(sToId, pModelInfo);
                if (pToDta == null)
                {
                    ServiceModule.ShowMsg("Could not find node " + sToId + " in digital twin.", MessageCategory.Warning);
                    return false;
                }

                pData.LinkData.Add(pLinkData);
                if (!pData.NodeData.Any(p => p.AssetId == sFromId)) pData.NodeData.Add(pFromDta);
                if (!pData.NodeData.Any(p => p.AssetId == sToId)) pData.NodeData.Add(pToDta);
            }

            if (bShowDualDrainage && pModelInfo.Conduits != null)
            {
                foreach (LinkProfileData item in pData.LinkData)
                {
                    // Takes the first other active conduit running between the same two nodes in
                    // the same direction; one running the other way is not matched.
                    Conduit? pConduit = pModelInfo.Conduits.FirstOrDefault(p => p.Active == true && p.AssetId != item.AssetId && p.FromNodeId == item.FromId && p.ToNodeId == item.ToId);
                    if (pConduit == null) continue;

                    LinkProfileData? pDualLink = GetLinkProfile(pConduit.AssetId, pModelInfo);
                    if (pDualLink == null) continue;

                    item.DualDrainage = pDualLink;
                }
            }

            m_pProfileData = pData;
            return true;
        }

        /// <summary>
        /// Searches junctions, outfalls, dividers and storages in that order and returns the first
        /// match, mapping the model elevation to InvertElevation. Outfalls carry no maximum depth,
        /// so Depth keeps its default for them. Null means the ID is not a node of these kinds.
        /// </summary>
        private NodeProfileData? GetNodeProfileData(string sID, SWMMModelInfo pModelInfo)
        {
            if (pModelInfo.Junctions != null)
            {
                Junction? pDta = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
                if (pDta != null)
                {
                    return new NodeProfileData()
                    {
                        AssetId = sID,
                        AssetType = (int)SewerAssetType.Junction,
                        NetworkIndex = pDta.NetworkIndex,

                        InvertElevation = pDta.Elevation,
                        Depth = pDta.DepthMax,
                        X = pDta.X,
                        Y = pDta.Y
                    };
                }
            }

            if (pModelInfo.Outfalls != null)
            {
                Outfall? pDta = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sID);
                if (pDta != null)
                {
                    return new NodeProfileData()
                    {
                        AssetId = sID,
                        AssetType = (int)SewerAssetType.Outfall,
                        NetworkIndex = pDta.NetworkIndex,

                        InvertElevation = pDta.Elevation,

                        X = pDta.X,
                        Y = pDta.Y
                    };
                }
            }

            if (pModelInfo.Dividers != null)
            {
                Divider? pDta = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sID);
                if (pDta != null)
                {
                    return new NodeProfileData()
                    {
                        AssetId = sID,
                        AssetType = (int)SewerAssetType.Divider,
                        NetworkIndex = pDta.NetworkIndex,

                        InvertElevation = pDta.Elevation,
                        Depth = pDta.DepthMax,
                        X = pDta.X,
                        Y = pDta.Y
                    };
                }
            }

            if (pModelInfo.Storages != null)
            {
                Storage? pDta = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sID);
                if (pDta != null)
                {
                    return new NodeProfileData()
                    {
                        AssetId = sID,
                        AssetType = (int)SewerAssetType.Storage,
                        NetworkIndex = pDta.NetworkIndex,

                        InvertElevation = pDta.Elevation,
                        Depth = pDta.DepthMax,
                        X = pDta.X,
                        Y = pDta.Y
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Same search order as GetNodeProfileData; null when not found, which
        /// btnMaxDepthTime_Click treats as no jump target.
        /// </summary>
        private string? GetNodeMaxDepthTime(string sID, SWMMModelInfo pModelInfo)
        {
            if (pModelInfo.Junctions != null)
            {
                Junction? pDta = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
                if (pDta != null)
                {
                    return pDta.MaxDepthTime;
                }
            }

            if (pModelInfo.Outfalls != null)
            {
                Outfall? pDta = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sID);
                if (pDta != null)
                {
                    return pDta.MaxDepthTime;
                }
            }

            if (pModelInfo.Dividers != null)
            {
                Divider? pDta = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sID);
                if (pDta != null)
                {
                    return pDta.MaxDepthTime;
                }
            }

            if (pModelInfo.Storages != null)
            {
                Storage? pDta = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sID);
                if (pDta != null)
                {
                    return pDta.MaxDepthTime;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches conduits, pumps, orifices, weirs and outlets in that order. Conduits carry full
        /// geometry, offsets and summary results; the other kinds get only their end nodes and
        /// fixed drawing sizes not read from the model (length 5 for pumps, length 10 and size 0.5
        /// for orifices, weirs and outlets). Null means the ID is not a link of these kinds.
        /// </summary>
        private LinkProfileData? GetLinkProfile(string sID, SWMMModelInfo pModelInfo)
        {
            if (pModelInfo.Conduits != null)
            {
                Conduit? pDta = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sID);
                if (pDta != null)
                {
                    LinkProfileData pItem = new LinkProfileData()
                    {
                        AssetId = sID,
                        AssetType = (int)SewerAssetType.Conduit,
                        NetworkIndex = pDta.NetworkIndex,

                        XSection = pDta.XSection,
                        FromId = pDta.FromNodeId,
                        ToId = pDta.ToNodeId,
                        Length = pDta.Length,
                        Size = pDta.DepthMax,
                        Roughness = pDta.Roughness,
                        FromOffset = pDta.InletOffset,
                        ToOffset = pDta.OutletOffset,
                        Slope = pDta.GetSummaryValue(7),
                        MaxCapacity = pDta.GetSummaryValue(3),
                        MaxDD = pDta.GetSummaryValue(5),
                        MaxQQ = pDta.MaxQQ,
                        MaxFlow = pDta.GetSummaryValue(0),
                        MaxDepth = pDta.GetSummaryValue(4),
                        DCap = pDta.DCap,
                        RDCap = pDta.RDCap,
                        ProposedSize = pDta.GetSummaryValue(8),
                        PeakFlow = pDta.PFlow,
                        PeakDepth = pDta.PDepth,
                        PeakDD = pDta.Pdd,
                        PeakQQ = pDta.PeakQQ,
                    };

                    // Model may store only the transect reference for closed/irregular conduits.
                    // In that case derive the effective section depth from the linked transect.
                    if (pDta.DepthMax <= 0 && pDta.XSection != null &&
                        pDta.XSection.Shape == XsectType.IRREGULAR)
                    {
                        string sTransect = pDta.XSection.Tsect;
                        if (!string.IsNullOrEmpty(sTransect) && pModelInfo.Transects != null)
                        {
                            CyneTra.Editor.SWMM.Transect? pTransect = pModelInfo.Transects.FirstOrDefault(
                                p => p.AssetId == sTransect);
                            if (pTransect != null)
                            {
                                pItem.Size = pTransect.GetMaxDepth();
                            }
                        }
                    }

                    return pItem;
                }
            }

            if (pModelInfo.Pumps != null)
            {
                Pump? pDta = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sID);
                if (pDta != null)
                {
                    return new LinkProfileData()
                    {
                        AssetId = sID,
                        AssetType = (int)SewerAssetType.Pump,
                        NetworkIndex = pDta.NetworkIndex,
                        FromId = pDta.FromNodeId,
                        ToId = pDta.ToNodeId,
                        Length = 5 // make it so it won't crash divide by 0
                    };
                }
            }

            if (pModelInfo.Orifices != null)
            {
                Orifice? pDta = pModelInfo.Orifices.FirstOrDefault(p => p.AssetId == sID);
                if (pDta != null)
                {
                    return new LinkProfileData()
                    {
                        AssetId = sID,
                        AssetType = (int)SewerAssetType.Orifice,
                        NetworkIndex = pDta.NetworkIndex,
                        FromId = pDta.FromNodeId,
                        ToId = pDta.ToNodeId,
                        Length = 10,
                        Size = 0.5
                    };
                }
            }

            if (pModelInfo.Weirs != null)
            {
                Weir? pDta = pModelInfo.Weirs.FirstOrDefault(p => p.AssetId == sID);
                if (pDta != null)
                {
                    return new LinkProfileData()
                    {
                        AssetId = sID,
                        AssetType = (int)SewerAssetType.Weir,
                        NetworkIndex = pDta.NetworkIndex,

                        FromId = pDta.FromNodeId,
                        ToId = pDta.ToNodeId,
                        Length = 10,
                        Size = 0.5
                    };
                }
            }

            if (pModelInfo.Outlets != null)
            {
                Outlet? pDta = pModelInfo.Outlets.FirstOrDefault(p => p.AssetId == sID);
                if (pDta != null)
                {
                    return new LinkProfileData()
                    {
                        AssetId = sID,
                        AssetType = (int)SewerAssetType.Outlet,
                        NetworkIndex = pDta.NetworkIndex,

                        FromId = pDta.FromNodeId,
                        ToId = pDta.ToNodeId,
                        Length = 10,
                        Size = 0.5
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Empties the list, drops the profile data and clears every series, leaving time and label
        /// settings as they are.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            lstAssets.Items.Clear();
            m_pProfileData = null;
            chart.Series.Clear();
        }

        /// <summary>
        /// Picks a node for the path search; the coordinator is released before the result is used,
        /// and a cancelled pick (empty ID) keeps the current text.
        /// </summary>
        private async void btnStartNode_Click(object sender, EventArgs e)
        {
            if (!TryAcquireSelection()) return;

            ServiceModule.ShowMsg("Please select a start node.", MessageCategory.Warning);
            string sID;
            try
            {
                sID = await GraphWorkspaceService.SelectAssetWithWorkspaceHiddenAsync(this, AssetIDType.SWMMNode);
            }
            finally
            {
                GraphWorkspaceService.SelectionCoordinator.Release(this);
            }

            if (string.IsNullOrEmpty(sID)) return;
            txtStartNode.Text = sID;
        }

        /// <summary>
        /// Same as the start-node pick, for the end box.
        /// </summary>
        private async void btnEndNode_Click(object sender, EventArgs e)
        {
            if (!TryAcquireSelection()) return;

            ServiceModule.ShowMsg("Please select an end node.", MessageCategory.Warning);
            string sID;
            try
            {
                sID = await GraphWorkspaceService.SelectAssetWithWorkspaceHiddenAsync(this, AssetIDType.SWMMNode);
            }
            finally
            {
                GraphWorkspaceService.SelectionCoordinator.Release(this);
            }

            if (string.IsNullOrEmpty(sID)) return;
            txtEndNode.Text = sID;
        }

        /// <summary>
        /// Selecting a list entry selects that link on the map and flashes it in the active map
        /// view. Its type comes from LinkData, so nothing happens before the profile is built.
        /// FlashFeature goes through QueuedTask.Run, the ArcGIS Pro queue for map work.
        /// </summary>
        private async void lstAssets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;
            string sID = lstAssets.SelectedItem.ToString();

            if (string.IsNullOrEmpty(sID))
            {
                ServiceModule.ShowMsg("Asset ID is empty.", MessageCategory.Warning);
                return;
            }

            if (m_pProfileData == null || m_pProfileData.LinkData == null) return;

            LinkProfileData pItem = m_pProfileData.LinkData.FirstOrDefault(p => p.AssetId == sID);
            if (pItem == null) return;

            Feature pFeature = await AssetModule.SelectAssetByID(pItem.AssetType, sID, false, true);
            if (pFeature == null) return;

            FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(pItem.AssetType);
            if (pFeatureLayer == null) return;

            await QueuedTask.Run(() =>
            {
                MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());
            });
        }

        /// <summary>
        /// Finds a path between the two node boxes and loads it into the list. A graph is built
        /// from the model honouring the registry's active-only tracing, limited to the map's
        /// selected links when Apply to selection is checked and enabled. Both nodes must be found,
        /// then GetShortestPathAstart returns the node sequence, with any exception treated as no
        /// path. GetPathLinkList turns the nodes into link IDs with the same filters, and the list
        /// is replaced and rebuilt.
        /// </summary>
        private async void btnFindPath_Click(object sender, EventArgs e)
        {
            string sStartNode = txtStartNode.Text;
            string sEndNode = txtEndNode.Text;
            if (string.IsNullOrEmpty(sStartNode) || string.IsNullOrEmpty(sEndNode))
                return;

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            HashSet<string> pSelSet = null;
            // pSelSet stays null when the selection is not applied.
            if (chkApplySelection.Checked && chkApplySelection.Enabled) pSelSet = await ModelWrapper.GetLinkSelectionIDSet();

            CyneTra.Core.GraphTree.Map pGraph = CyneTra.Core.GraphTree.Map.BuildModelMap(pModelInfo, pRegInfo.TraceActiveOnly, pSelSet);
            if (pGraph == null) return;

            if (!pGraph.SetStartNode(sStartNode))
            {
                ServiceModule.ShowMsg("Could not locate the start node record.", MessageCategory.Warning);
                return;
            }
            if (!pGraph.SetEndNode(sEndNode))
            {
                ServiceModule.ShowMsg("Could not locate the end node record.", MessageCategory.Warning);
                return;
            }
            SearchEngine search = new SearchEngine(pGraph);

            List<CyneTra.Core.GraphTree.Node> pNodeList = null;
            try
            {
                pNodeList = search.GetShortestPathAstart();
            }
            catch
            {
            }

            if (pNodeList == null || pNodeList.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find the path.  The network may not be connected properly.", MessageCategory.Warning);
                return;
            }

            List<string> paths = CyneTra.Core.GraphTree.Map.GetPathLinkList(pModelInfo, pNodeList, pRegInfo.TraceActiveOnly, pSelSet);
            if (paths == null || paths.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find the path.  The network may not be connected properly.", MessageCategory.Warning);
                return;
            }

            lstAssets.Items.Clear();
            foreach (var item in paths)
            {
                lstAssets.Items.Add(item);
            }

            RecalculateProfile();
        }

        private void frmAssetSWMMGraphProfile_FormClosing(object sender, FormClosingEventArgs e)
        {
            ApplyCloseState();
        }

        /// <summary>
        /// Runs once; cancels a map pick this form still owns and detaches from the property
        /// window, so a closed form stops recalculating on grid edits.
        /// </summary>
        private void ApplyCloseState()
        {
            if (m_bCloseStateApplied) return;
            m_bCloseStateApplied = true;
            GraphWorkspaceService.SelectionCoordinator.CancelIfOwner(this);
            if (_docWinProperty != null) _docWinProperty.PropertyGridValueChanged -= DocWinProperty_PropertyGridValueChanged;
        }

        /// <summary>
        /// The coordinator has one owner at a time. When another graph owns it, that graph is
        /// brought forward and a warning shown, and the caller must not start a pick.
        /// </summary>
        private bool TryAcquireSelection()
        {
            GraphSelectionCoordinator coordinator = GraphWorkspaceService.SelectionCoordinator;
            if (coordinator.TryAcquire(this)) return true;

            if (coordinator.Owner is IGraphWorkspaceDocument owner) GraphWorkspaceService.ActivateGraph(owner);
            ServiceModule.ShowMsg("Another graph is currently selecting assets. Finish or cancel that selection first.", MessageCategory.Warning);
            return false;
        }

        private void chkHGL_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart(false, 0, 0);
        }

        /// <summary>
        /// Finds a link touching the given link's upstream or downstream node: upstream means a
        /// link whose to-node is this link's from-node, downstream one whose from-node is its
        /// to-node. Kinds are tried as conduits, pumps, orifices, weirs, outlets and the first
        /// match is returned, so where several links meet the first in model order wins. An unknown
        /// link or no neighbour gives an empty string.
        /// </summary>
        private string GetOtherLink(SWMMModelInfo pModelInfo, string sLink, bool bUpstream)
        {
            if (pModelInfo == null) return "";

            int nType = 0;
            string sAssetID = "";
            string sFromID = "";
            string sToID = "";
            if (!pModelInfo.FindLink(sLink, ref nType, ref sAssetID, ref sFromID, ref sToID)) return "";

            if (pModelInfo.Conduits != null)
            {
                if (bUpstream)
                {
                    Conduit? pDta = pModelInfo.Conduits.FirstOrDefault(p => p.ToNodeId == sFromID);
                    if (pDta != null)
                    {
                        return pDta.AssetId;
                    }
                }
                else
                {
                    Conduit? pDta = pModelInfo.Conduits.FirstOrDefault(p => p.FromNodeId == sToID);
                    if (pDta != null)
                    {
                        return pDta.AssetId;
                    }
                }
            }

            if (pModelInfo.Pumps != null)
            {
                if (bUpstream)
                {
                    Pump? pDta = pModelInfo.Pumps.FirstOrDefault(p => p.ToNodeId == sFromID);
                    if (pDta != null)
                    {
                        return pDta.AssetId;
                    }
                }
                else
                {
                    Pump? pDta = pModelInfo.Pumps.FirstOrDefault(p => p.FromNodeId == sToID);
                    if (pDta != null)
                    {
                        return pDta.AssetId;
                    }
                }
            }

            if (pModelInfo.Orifices != null)
            {
                if (bUpstream)
                {
                    Orifice? pDta = pModelInfo.Orifices.FirstOrDefault(p => p.ToNodeId == sFromID);
                    if (pDta != null)
                    {
                        return pDta.AssetId;
                    }
                }
                else
                {
                    Orifice? pDta = pModelInfo.Orifices.FirstOrDefault(p => p.FromNodeId == sToID);
                    if (pDta != null)
                    {
                        return pDta.AssetId;
                    }
                }
            }

            if (pModelInfo.Weirs != null)
            {
                if (bUpstream)
                {
                    Weir? pDta = pModelInfo.Weirs.FirstOrDefault(p => p.ToNodeId == sFromID);
                    if (pDta != null)
                    {
                        return pDta.AssetId;
                    }
                }
                else
                {
                    Weir? pDta = pModelInfo.Weirs.FirstOrDefault(p => p.FromNodeId == sToID);
                    if (pDta != null)
                    {
                        return pDta.AssetId;
                    }
                }
            }

            if (pModelInfo.Outlets != null)
            {
                if (bUpstream)
                {
                    Outlet? pDta = pModelInfo.Outlets.FirstOrDefault(p => p.ToNodeId == sFromID);
                    if (pDta != null)
                    {
                        return pDta.AssetId;
                    }
                }
                else
                {
                    Outlet? pDta = pModelInfo.Outlets.FirstOrDefault(p => p.FromNodeId == sToID);
                    if (pDta != null)
                    {
                        return pDta.AssetId;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Extends the chain at its upstream end. The list can run either way, since Reverse flips
        /// it, so the first two links decide: if the first flows into the second the upstream end
        /// is at the front; if the second flows into the first it is the last item and the new link
        /// is appended. Example: [C1 J1→J2, C2 J2→J3] looks for a link ending at J1 and inserts it
        /// first; reversed [C2, C1] finds the same link and appends it. With one link it goes to
        /// the front.
        /// </summary>
        private void mnuAddUpstream_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            string sLink = lstAssets.Items[0].ToString();
            string sTail = "";
            if (lstAssets.Items.Count > 1) sTail = lstAssets.Items[1].ToString();
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return;

            bool bFront = true;
            string sResultLink = "";
            if (string.IsNullOrEmpty(sTail))
            {
                sResultLink = GetOtherLink(pModelInfo, sLink, true);
            }
            else
            {
                int nType = 0;
                string sAssetID1 = "";
                string sFromID = "";
                string sToID = "";
                if (!pModelInfo.FindLink(sLink, ref nType, ref sAssetID1, ref sFromID, ref sToID)) return;

                int nType2 = 0;
                string sAssetID2 = "";
                string sFromID2 = "";
                string sToID2 = "";
                if (!pModelInfo.FindLink(sTail, ref nType2, ref sAssetID2, ref sFromID2, ref sToID2)) return;

                if (sToID == sFromID2)
                {
                    bFront = true;
                    sResultLink = GetOtherLink(pModelInfo, sLink, true);
                }
                else if (sToID2 == sFromID)
                {
                    bFront = false;
                    string sLast = lstAssets.Items[lstAssets.Items.Count - 1].ToString();
                    sResultLink = GetOtherLink(pModelInfo, sLast, true);
                }
            }

            if (string.IsNullOrEmpty(sResultLink)) return;
            if (bFront)
            {
                lstAssets.Items.Insert(0, sResultLink);
            }
            else
            {
                lstAssets.Items.Add(sResultLink);
            }
            RecalculateProfile();
        }

        /// <summary>
        /// Mirror of the upstream case, judged from the last two links. If the last link follows
        /// the one before it, the downstream end is at the back and the new link is appended; if it
        /// comes before it, the list is reversed and the link after the first item is inserted at
        /// the front. Example: reversed [C2 J2→J3, C1 J1→J2] finds the link leaving J3 and puts it
        /// first.
        /// </summary>
        private void mnuAddDownstream_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            string sLink = lstAssets.Items[lstAssets.Items.Count - 1].ToString();
            string sTail = "";
            if (lstAssets.Items.Count > 1) sTail = lstAssets.Items[lstAssets.Items.Count - 2].ToString();
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return;

            bool bFront = false;
            string sResultLink = "";
            if (string.IsNullOrEmpty(sTail))
            {
                sResultLink = GetOtherLink(pModelInfo, sLink, false);
            }
            else
            {
                int nType = 0;
                string sAssetID1 = "";
                string sFromID = "";
                string sToID = "";
                if (!pModelInfo.FindLink(sLink, ref nType, ref sAssetID1, ref sFromID, ref sToID)) return;

                int nType2 = 0;
                string sAssetID2 = "";
                string sFromID2 = "";
                string sToID2 = "";
                if (!pModelInfo.FindLink(sTail, ref nType2, ref sAssetID2, ref sFromID2, ref sToID2)) return;

                if (sFromID == sToID2)
                {
                    bFront = false;
                    sResultLink = GetOtherLink(pModelInfo, sLink, false);
                }
                else if (sToID == sFromID2)
                {
                    bFront = true;
                    string sLast = lstAssets.Items[0].ToString();
                    sResultLink = GetOtherLink(pModelInfo, sLast, false);
                }
            }

            if (string.IsNullOrEmpty(sResultLink)) return;
            if (bFront)
            {
                lstAssets.Items.Insert(0, sResultLink);
            }
            else
            {
                lstAssets.Items.Add(sResultLink);
            }
            RecalculateProfile();
        }

        /// <summary>
        /// Joins checked captions in list order with commas and no spaces; example: ID and Flow
        /// checked give "ID,Flow". No checks or no items give an empty string.
        /// </summary>
        private string GetSelectedFields(CheckedComboBoxEdit pCombo)
        {
            if (pCombo.Properties.Items == null || pCombo.Properties.Items.Count < 1) return "";

            string sFields = "";
            for (int n = 0; n < pCombo.Properties.Items.Count; n++)
            {
                if (pCombo.Properties.Items[n].CheckState != CheckState.Checked) continue;
                if (string.IsNullOrEmpty(sFields)) sFields = pCombo.Properties.Items[n].ToString();
                else sFields += "," + pCombo.Properties.Items[n].ToString();
            }

            return sFields;
        }

        /// <summary>
        /// An item is checked when its caption equals one of the comma-separated entries in
        /// sFields. sFields must not be null.
        /// </summary>
        private void SetSelectedFields(CheckedComboBoxEdit pCombo, string sFields)
        {
            if (pCombo.Properties.Items == null || pCombo.Properties.Items.Count < 1) return;

            for (int n = 0; n < pCombo.Properties.Items.Count; n++)
            {
                string sItem = pCombo.Properties.Items[n].ToString();
                // Entries are trimmed, so "ID, Flow" and "ID,Flow" check the same items; unlisted
                // items are unchecked.
                if (sFields.Split(',').Select(s => s.Trim()).Contains(sItem)) pCombo.Properties.Items[n].CheckState = CheckState.Checked;
                else pCombo.Properties.Items[n].CheckState = CheckState.Unchecked;
            }
        }

        /// <summary>
        /// Output is read again before points are rebuilt, so labels come from the active
        /// scenario's results; a failed build skips the redraw.
        /// </summary>
        private void cmbLinkLabelFld_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_pProfileData == null) return;
            m_pProfileData.ReadOutput(m_sScenario);
            if (!m_pProfileData.PopulateDataPoints(m_nLinkOffset, m_bWorstCase, GetSelectedFields(cmbLinkLabelFld), (ProfileNodeLabelField)cmbNodeLabelFld.SelectedIndex)) return;
            RefreshChart(false, 0, 0);
        }

        /// <summary>
        /// Node label choice feeds PopulateDataPoints, so points are rebuilt and redrawn.
        /// </summary>
        private void cmbNodeLabelFld_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_pProfileData == null) return;
            m_pProfileData.ReadOutput(m_sScenario);
            if (!m_pProfileData.PopulateDataPoints(m_nLinkOffset, m_bWorstCase, GetSelectedFields(cmbLinkLabelFld), (ProfileNodeLabelField)cmbNodeLabelFld.SelectedIndex)) return;
            RefreshChart(false, 0, 0);
        }

        /// <summary>
        /// Grey marks the current scenario, which stays checked and cannot be unchecked.
        /// </summary>
        private void treeScenario_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor) e.Cancel = true;
        }

        private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor) e.Cancel = true;
        }

        /// <summary>
        /// A check change on another scenario redraws to add or remove its HGL line and updates
        /// caption listeners.
        /// </summary>
        private void treeScenario_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (SystemColors.GrayText != e.Node.ForeColor)
            {
                RefreshChart(false, 0, 0);
                NotifyWorkspacePresentationChanged();
            }
        }

        /// <summary>
        /// Exports the chart as PDF scaled to the page or as PNG, chosen by filter index; only the
        /// first two filter choices write a file.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "PDF files (*.pdf)|*.pdf|PNG files (*.png)|*.png|All files (*.*)|*.*";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string exportFilePath = saveFileDialog1.FileName;

                if (saveFileDialog1.FilterIndex == 1)
                {
                    chart.OptionsPrint.SizeMode = DevExpress.XtraCharts.Printing.PrintSizeMode.Zoom;
                    chart.ExportToPdf(exportFilePath, new DevExpress.XtraPrinting.PdfExportOptions() { ConvertImagesToJpeg = false });
                }
                else if (saveFileDialog1.FilterIndex == 2)
                {
                    chart.ExportToImage(exportFilePath, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// Saves the chain as a named graph. The GraphInfo carries the link list, node boxes, label
        /// fields, HGL and apply-selection flags, chart options and designer layout;
        /// frmCreateSavedGraph supplies the name. A graph with the same name, ignoring case, is
        /// replaced, else the new one is appended. Checked non-grey scenarios are added before the
        /// list is written to the database, and the document window adds or refreshes the entry
        /// depending on whether it was new.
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

            GraphInfo pGraphInfo = new GraphInfo();
            pGraphInfo.GraphType = GraphType.Profile;
            pGraphInfo.AssetType = (int)SewerAssetType.Conduit;
            pGraphInfo.AssetId = "";
            pGraphInfo.AssetList = pAssetList;

            pGraphInfo.StartNode = txtStartNode.Text;
            pGraphInfo.EndNode = txtEndNode.Text;

            pGraphInfo.NodeLabelFld = cmbNodeLabelFld.Text;
            pGraphInfo.LinkLabelFld = cmbLinkLabelFld.Text;
            pGraphInfo.DisplayHGL = chkHGL.Checked;

            pGraphInfo.ApplySelection = chkApplySelection.Checked;

            pGraphInfo.Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions, false);
            pGraphInfo.ChartLayout = ChartDesignerLayoutManager.CaptureLayout(chart);

            frmCreateSavedGraph pDialog = new frmCreateSavedGraph();
            if (!pDialog.Init(pGraphInfo)) return;

            pDialog.ShowDialog();
            if (!pDialog.m_bOK) return;
            if (string.IsNullOrEmpty(pGraphInfo.Name)) return;
            List<GraphInfo> pList = AssetService.GetInstance().GetGraphInfos();
            if (pList == null) pList = new List<GraphInfo>();

            int ni = pList.FindIndex(item => item.Name.ToUpper() == pGraphInfo.Name.ToUpper());
            bool bNewItem = true;
            if (ni >= 0)
            {
                pList[ni] = pGraphInfo;
                bNewItem = false;
            }
            else pList.Add(pGraphInfo);

            if (treeScenario.Nodes.Count > 0)
            {
                List<TreeNode> pNodeList = GetAllNodes(treeScenario.Nodes[0]);
                foreach (var item in pNodeList)
                {
                    if (item.ForeColor == SystemColors.GrayText) continue;

                    if (item.Checked == false) continue;

                    string sName = item.Name;
                    if (string.IsNullOrEmpty(sName)) continue;

                    if (pGraphInfo.Scenarios == null) pGraphInfo.Scenarios = new List<string>();
                    pGraphInfo.Scenarios.Add(sName);
                }
            }

            if (AssetService.GetInstance().SaveGraphInfoToDB(pList))
            {
                if (DocWinData.Instance != null)
                {
                    if (bNewItem) DocWinData.Instance.AddGraphItem(pGraphInfo);
                    else DocWinData.Instance.UpdateGraphItems();
                }
            }
        }

        /// <summary>
        /// Replaces the map selection with all listed links; the first argument false marks the IDs
        /// as links, as RefreshMapSelection passes true for nodes.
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

            GISTools.ClearSelection();
            await AssetModule.AddAssetListSelection(false, pAssetList, true);
        }

        private void cmbLinkLabelFld_PropertiesChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Fires on each change of the checked link fields and rebuilds points with the new
        /// comma-joined list.
        /// </summary>
        private void cmbLinkLabelFld_EditValueChanged(object sender, EventArgs e)
        {
            if (m_pProfileData == null) return;
            m_pProfileData.ReadOutput(m_sScenario);
            if (!m_pProfileData.PopulateDataPoints(m_nLinkOffset, m_bWorstCase, GetSelectedFields(cmbLinkLabelFld), (ProfileNodeLabelField)cmbNodeLabelFld.SelectedIndex)) return;
            RefreshChart(false, 0, 0);
        }

        /// <summary>
        /// Fills the Paths drop-down with one "start -&gt; end" entry per upstream node, at most
        /// 40; btnAutoPaths_DropDownItemClicked splits the text on "-&gt;" to get both nodes back.
        /// </summary>
        public void SetDropdownMenu(List<string> pList, string sEndNode)
        {
            btnAutoPaths.DropDown.Items.Clear();
            if (pList == null || pList.Count < 1 || string.IsNullOrEmpty(sEndNode)) return;

            int n = 0;
            foreach (var item in pList)
            {
                n++;
                btnAutoPaths.DropDown.Items.Add(item + " -> " + sEndNode);
                if (n >= 40) break; // limit to 40 items
            }
        }

        /// <summary>
        /// Runs a path search from code: sets both boxes, calls the Find Path handler, clears the
        /// map selection when the map's combination method is New, then selects the listed links on
        /// the map.
        /// </summary>
        public void FindPath(string sStartNode, string sEndNode)
        {
            if (string.IsNullOrEmpty(sStartNode) || string.IsNullOrEmpty(sEndNode)) return;
            txtStartNode.Text = sStartNode;
            txtEndNode.Text = sEndNode;
            btnFindPath_Click(null, null);
            if (SelectionEnvironment.CombinationMethod == SelectionCombinationMethod.New) MappingTool.ClearSelection();

            btnMapSelection_Click(null, null);
        }

        /// <summary>
        /// Ends any live selection, picks a downstream node under the coordinator and opens the
        /// path dialog with this form as m_pParent; a cancelled pick or failed Init opens nothing.
        /// </summary>
        private async void btnAutoPaths_Click(object sender, EventArgs e)
        {
            if (!TryAcquireSelection()) return;

            AssetModule.CancelLiveSelect();

            ServiceModule.ShowMsg("Please select a downstream node to trace.", MessageCategory.Warning);
            string sID;
            try
            {
                sID = await GraphWorkspaceService.SelectAssetWithWorkspaceHiddenAsync(this, AssetIDType.SWMMNode);
            }
            finally
            {
                GraphWorkspaceService.SelectionCoordinator.Release(this);
            }

            if (string.IsNullOrEmpty(sID)) return;

            frmAssetSWMMGraphProfilePath pDialog = new frmAssetSWMMGraphProfilePath();
            pDialog.m_pParent = this;
            if (!pDialog.Init(sID)) return;
            pDialog.ShowDialog(this);
        }

        /// <summary>
        /// Lists the upstream tips of the downstream node, fills the Paths drop-down with them,
        /// traces from the first tip to that node and optionally switches to worst case. False when
        /// no tips are found.
        /// </summary>
        public bool SetProfile(string sDownstreamNode, bool bWorstCase)
        {
            List<string> upstreamNodes = ModelWrapper.GetUpstreamTipTops(sDownstreamNode);
            if (upstreamNodes == null || upstreamNodes.Count < 1) return false;

            SetDropdownMenu(upstreamNodes, sDownstreamNode);

            string sUpstreamNode = upstreamNodes[0];
            string sEndNode = sDownstreamNode;

            FindPath(sUpstreamNode, sEndNode);

            if (bWorstCase) btnWorstCase_Click(null, null);
            m_bWorstCase = bWorstCase;
            return true;
        }

        /// <summary>
        /// Splits the entry back into start and end nodes and traces that path. A rebuild always
        /// draws time-step data, so worst case is reapplied when it was on.
        /// </summary>
        private void btnAutoPaths_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem == null) return;
            string sTxt = e.ClickedItem.Text;
            if (string.IsNullOrEmpty(sTxt)) return;

            string sStart = StringHandling.GetFirstToken(sTxt, "->");
            string sEnd = StringHandling.TrimFirstToken(sTxt, "->");

            FindPath(sStart, sEnd);

            if (m_bWorstCase) btnWorstCase_Click(null, null);
        }

        private void btnDesigner_Click(object sender, EventArgs e)
        {
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        /// <summary>
        /// Fire-and-forget wrapper so event handlers and synchronous callers can start a rebuild
        /// without awaiting it.
        /// </summary>
        private async void RecalculateProfile()
        {
            await RecalculateProfileAsync();
        }

        /// <summary>
        /// Full rebuild: link list to profile records, output read for the active scenario, points
        /// built for m_nTimeStep with worst case passed as false, then ground, defects and redraw.
        /// A failed PopulateProfileData leaves the previous profile and chart in place.
        /// </summary>
        private async Task RecalculateProfileAsync()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            if (PopulateProfileData(m_pGraphOptions.ShowProfileDualDrainage.Value))
            {
                if (m_pProfileData == null) return;
                m_pProfileData.ReadOutput(m_sScenario);
                m_pProfileData.TimeStep = m_nTimeStep;
                if (!m_pProfileData.PopulateDataPoints(m_nLinkOffset, false, GetSelectedFields(cmbLinkLabelFld), (ProfileNodeLabelField)cmbNodeLabelFld.SelectedIndex)) return;
                await m_pProfileData.PopulateGourndDataPointsAsync();
                m_pProfileData.PopulateLinkDefectDataPoints();

                RefreshChart(false, 0, 0);
            }
        }

        /// <summary>
        /// Reverses the link order and rebuilds, laying the profile out from the other end; items
        /// are cast to string, which is what the list holds throughout.
        /// </summary>
        private void btnReverse_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 2) return;
            List<string> items = new List<string>(lstAssets.Items.Cast<string>());
            items.Reverse();
            lstAssets.Items.Clear();
            foreach (var item in items)
            {
                lstAssets.Items.Add(item);
            }
            RecalculateProfile();
        }

        /// <summary>
        /// Drops the link at the upstream end. If the first link flows into the second the upstream
        /// end is the front, else the back. Example: [C1 J1→J2, C2 J2→J3] removes C1; reversed [C2,
        /// C1] removes the last item, again C1. Needs at least two links.
        /// </summary>
        private void mnuRemoveUpstream_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 2) return;
            string sLink = lstAssets.Items[0].ToString();
            string sTail = lstAssets.Items[1].ToString();

            if (string.IsNullOrEmpty(sTail)) return;
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return;

            int nType = 0;
            string sAssetID1 = "";
            string sFromID = "";
            string sToID = "";
            if (!pModelInfo.FindLink(sLink, ref nType, ref sAssetID1, ref sFromID, ref sToID)) return;

            int nType2 = 0;
            string sAssetID2 = "";
            string sFromID2 = "";
            string sToID2 = "";
            if (!pModelInfo.FindLink(sTail, ref nType2, ref sAssetID2, ref sFromID2, ref sToID2)) return;

            bool bFront = sToID == sFromID2 ? true : false;

            if (bFront)
            {
                lstAssets.Items.RemoveAt(0);
            }
            else
            {
                lstAssets.Items.RemoveAt(lstAssets.Items.Count - 1);
            }

            RecalculateProfile();
        }

        /// <summary>
        /// Same orientation test with the ends swapped: in downstream order the last link goes, in
        /// reversed order the first. Example: [C1 J1→J2, C2 J2→J3] removes C2.
        /// </summary>
        private void mnuRemoveDownstream_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 2) return;
            string sLink = lstAssets.Items[0].ToString();
            string sTail = lstAssets.Items[1].ToString();
            if (string.IsNullOrEmpty(sTail)) return;
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return;

            int nType = 0;
            string sAssetID1 = "";
            string sFromID = "";
            string sToID = "";
            if (!pModelInfo.FindLink(sLink, ref nType, ref sAssetID1, ref sFromID, ref sToID)) return;

            int nType2 = 0;
            string sAssetID2 = "";
            string sFromID2 = "";
            string sToID2 = "";
            if (!pModelInfo.FindLink(sTail, ref nType2, ref sAssetID2, ref sFromID2, ref sToID2)) return;

            bool bFront = sToID == sFromID2 ? true : false;

            if (bFront)
            {
                lstAssets.Items.RemoveAt(lstAssets.Items.Count - 1);
            }
            else
            {
                lstAssets.Items.RemoveAt(0);
            }

            RecalculateProfile();
        }

        private void AfterAssetChanged(string sID1, string sID2)
        {
            if (string.IsNullOrEmpty(sID1) && string.IsNullOrEmpty(sID2))
            {
                return;
            }
        }

        /// <summary>
        /// Double-click shows the nearest asset's attributes, outside Select on Profile mode. The
        /// click's x becomes a distance; the nearest node is taken by distance and the nearest link
        /// point among those at or beyond the click. The node wins within 5 distance units (chart
        /// units, not pixels), otherwise the link, typed from LinkData. Example: nodes at 100 and
        /// 200, a click at 102 picks node 100; a click at 130 picks the link point at 200. Nothing
        /// found leaves an empty ID, which ReadAssetData ignores.
        /// </summary>
        private async void chart_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (btnSelectOnProfile.Checked) return; // Select mode handled by the dedicated chart handler.
            if (m_pProfileData == null || m_pProfileData.LinkData == null) return;

            ChartHitInfo hitInfo = chart.CalcHitInfo(e.Location, true);
            XYDiagram diagram = (XYDiagram)chart.Diagram;
            if (diagram == null) return;

            DiagramCoordinates coords = diagram.PointToDiagram(e.Location);
            if (coords.IsEmpty) return;

            double clickedDistance = coords.NumericalArgument;

            NodeDataPoint closestNode = m_pProfileData.NodePoints.OrderBy(p => Math.Abs(p.Distance - clickedDistance)).FirstOrDefault();
            LinkDataPoint closestLink = m_pProfileData.LinkPoints.Where(p => p.Distance >= clickedDistance).OrderBy(p => Math.Abs(p.Distance - clickedDistance)).FirstOrDefault();

            string assetId = "";
            int assetType = -1;
            double nodeDistance = closestNode != null ? Math.Abs(closestNode.Distance - clickedDistance) : double.MaxValue;
            double linkDistance = closestLink != null ? Math.Abs(closestLink.Distance - clickedDistance) : double.MaxValue;

            if (nodeDistance < 5.0 && closestNode != null)
            {
                assetId = closestNode.AssetId;
                assetType = closestNode.AssetType;
            }
            else if (closestLink != null)
            {
                assetId = closestLink.AssetId;
                LinkProfileData pItem = m_pProfileData.LinkData?.FirstOrDefault(p => p.AssetId == assetId);
                if (pItem == null) return;

                assetType = pItem.AssetType;
            }

            ReadAssetData(assetId, assetType);
        }

        /// <summary>
        /// Selects the feature with the third argument false and loads it into the property window
        /// under the layer mapped for its type; empty IDs and negative types are ignored.
        /// </summary>
        private async void ReadAssetData(string assetId, int assetType)
        {
            if (string.IsNullOrEmpty(assetId) || assetType < 0) return;

            Feature pFeature = await AssetModule.SelectAssetByID(assetType, assetId, false, true);
            if (pFeature != null)
            {
                await DocWinProperty.Instance.ReadAssetData(assetType, assetId, pFeature, AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(assetType).LayerName);
            }
        }

        /// <summary>
        /// Double-clicking a listed link selects it and shows its attributes; its type comes from
        /// LinkData, so the profile must be built.
        /// </summary>
        private async void lstAssets_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;
            string sID = lstAssets.SelectedItem.ToString();

            if (string.IsNullOrEmpty(sID))
            {
                ServiceModule.ShowMsg("Asset ID is empty.", MessageCategory.Warning);
                return;
            }

            if (m_pProfileData == null || m_pProfileData.LinkData == null) return;

            LinkProfileData pItem = m_pProfileData.LinkData.FirstOrDefault(p => p.AssetId == sID);
            if (pItem == null) return;

            Feature pFeature = await AssetModule.SelectAssetByID(pItem.AssetType, sID, false, true);
            if (pFeature != null)
            {
                await DocWinProperty.Instance.ReadAssetData(pItem.AssetType, sID, pFeature, AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(0).LayerName);
            }
        }

        /// <summary>
        /// Renders the chart at its current size into a bitmap and puts that image on the
        /// clipboard.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            using (Bitmap bitmap = new Bitmap(chart.Width, chart.Height))
            {
                chart.DrawToBitmap(bitmap, new Rectangle(0, 0, chart.Width, chart.Height));
                Clipboard.SetImage(bitmap);
            }
        }

        /// <summary>
        /// Empties the profile selection, removes its orange overlays and clears the map selection
        /// as well.
        /// </summary>
        private void btnClearProfileSelection_Click(object sender, EventArgs e)
        {
            selectedProfileAssets.Clear();
            RefreshProfileSelection();
            GISTools.ClearSelection();
        }
    }
}
