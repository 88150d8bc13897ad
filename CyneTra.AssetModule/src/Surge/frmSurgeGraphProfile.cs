/*
 * Plots a surge profile: an ordered set of network nodes is laid out along cumulative
 * straight-line map distance, and head or pressure at one surge output time step is charted across
 * them. Setup runs through InitAsync, InitAsync(int) or InitEmptyAsync, which call
 * InitControlAsync to fill the time combo, scenario tree, parameter list and pipe fields.
 * PopulateList or AddOutput then read each node's surge output into m_pOutputs and lstAssets, and
 * RefreshChart turns that data into chart series through CalculateDistance and GetDatapoints.
 * While m_bInit is true, the check-list and time-combo handlers do not redraw. The form also acts
 * as a graph workspace document that can be captioned, refreshed, time-stepped and persisted, and
 * it shares a map-selection coordinator with other graphs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using CyneTra.Application;
using CyneTra.AssetModule.Report;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Map = CyneTra.Core.GraphTree.Map;

namespace CyneTra.AssetModule.Surge
{
    /// <summary>
    /// The three workspace interfaces let a hosting workspace read the tab caption, hide the side
    /// controls, push a time step, trigger a data refresh and capture the settings for saving, as
    /// well as run the close logic.
    /// </summary>
    public class frmSurgeGraphProfile : Form, IGraphWorkspaceDocument, IGraphWorkspacePersistable,
        IGraphWorkspaceTimeStepAware
    {
        /// <summary>
        /// Guards ApplyCloseState so that the workspace close callback and FormClosing together
        /// cancel this form's map selection only once.
        /// </summary>
        private bool m_bCloseStateApplied;
        /// <summary>
        /// Holds the per-node surge data read from the .surgeout file. PopulateList and AddOutput
        /// keep it in step with lstAssets, while chart, report and selection code find entries by
        /// AssetID. It stays null until PopulateList passes its file checks or InitEmptyAsync
        /// assigns an empty list.
        /// </summary>
        private List<SurgeProfileData> m_pOutputs;

        /// <summary>
        /// Links along the current node path, either from Find Path or restored from saved graph
        /// info. CalculateDistance uses them to place link labels between consecutive nodes, and
        /// CheckLinkLabelStatus enables the link label controls only while this list has entries.
        /// </summary>
        private List<Link> m_pSurgeLinks = null;

        /// <summary>
        /// Both units are overwritten from ModelService on every init path, so these defaults only
        /// apply before that. They are passed to every surge output read and to the axis unit
        /// label.
        /// </summary>
        private FlowUnit m_nFlowUnit = FlowUnit.LPS; // Unit of measure
        private PressureUnit m_nPressureUnit = PressureUnit.M; // Unit of measure

        /// <summary>
        /// Index into cmbTime's items, also used as the row index into each node's output time
        /// series in GetDatapoints.
        /// </summary>
        private int m_nTimeStep = 0;
        /// <summary>
        /// Passed into and out of the graph options and the right-click options dialog. A change
        /// made in the dialog triggers a full chart rebuild.
        /// </summary>
        private bool m_bAbsoluteValue = false;

        /// <summary>
        /// Scenario whose .surgeout file PopulateList and AddOutput read. It is refreshed from the
        /// active scenario by InitControlAsync and RefreshWorkspaceDataAsync.
        /// </summary>
        private string m_sScenario = "";
        /// <summary>
        /// True while code repopulates controls, so lstAssets_ItemCheck and
        /// cmbTime_SelectedIndexChanged return without redrawing for each intermediate change.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// Set by the Stop button and polled between steps by the auto forward and auto backward
        /// loops.
        /// </summary>
        private bool m_bStop = false;

        /// <summary>
        /// Graph display options, restored from saved graph info or set to defaults in
        /// InitControlAsync, and replaced after the options dialog is accepted.
        /// </summary>
        private GraphOptionInfo m_pGraphOptions;

        /// <summary>
        /// A fixed Y range chosen in the options dialog. It is reapplied on time-step changes and
        /// workspace refreshes only while max is greater than min, and it is cleared when the
        /// parameter changes.
        /// </summary>
        private bool m_bSetRange = false;
        private double m_rRangeMin = 0;
        private double m_rRangeMax = 0;

        /// <summary>
        /// Network graph for the path search. It is built from the model on the first Find Path and
        /// reused afterwards with its visited flags reset.
        /// </summary>
        private Map m_pGraphMap = null;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The tab caption includes the start and end node text, so each edit to either box raises
        /// WorkspacePresentationChanged.
        /// </summary>
        public frmSurgeGraphProfile()
        {
            InitializeComponent();
            txtStartNode.TextChanged += (_, _) => NotifyWorkspacePresentationChanged();
            txtEndNode.TextChanged += (_, _) => NotifyWorkspacePresentationChanged();
        }

        Form IGraphWorkspaceDocument.WorkspaceForm => this;

        /// <summary>
        /// Builds the caption from the start and end boxes, falling back to the first and last list
        /// items when a box is blank. The parameter and time text are then appended. Example: blank
        /// boxes, a list J1…J5, Head at time 0.5 gives "Surge Profile - J1 to J5 — Head — 0.5".
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabCaption
        {
            get
            {
                string start = txtStartNode.Text?.Trim();
                string end = txtEndNode.Text?.Trim();
                if (string.IsNullOrWhiteSpace(start) && lstAssets.Items.Count > 0)
                    start = lstAssets.Items[0]?.ToString();
                if (string.IsNullOrWhiteSpace(end) && lstAssets.Items.Count > 1)
                    end = lstAssets.Items[lstAssets.Items.Count - 1]?.ToString();
                string assetText = string.IsNullOrWhiteSpace(start) && string.IsNullOrWhiteSpace(end)
                    ? "Surge Profile"
                    : "Surge Profile - " + (start ?? "?") + " to " + (end ?? "?");
                string detail = string.Join(" — ", new[] { cmbParameter.Text, cmbTime.Text }
                    .Where(value => !string.IsNullOrWhiteSpace(value)));
                return string.IsNullOrWhiteSpace(detail)
                    ? assetText
                    : assetText + " — " + detail;
            }
        }

        /// <summary>
        /// The tooltip is the same text as the caption.
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabTooltip =>
            ((IGraphWorkspaceDocument)this).WorkspaceTabCaption;

        public event EventHandler WorkspacePresentationChanged;

        /// <summary>
        /// Hides or shows the left panel and toolstrip together, then reruns layout so the chart
        /// fills the freed space.
        /// </summary>
        void IGraphWorkspaceDocument.SetWorkspaceControlsVisible(bool visible)
        {
            panel1.Visible = visible;
            toolStrip1.Visible = visible;
            PerformLayout();
        }

        void IGraphWorkspaceDocument.OnWorkspaceActivated() => Focus();

        /// <summary>
        /// Ignores steps outside the time list. If the index differs, assigning SelectedIndex
        /// raises the combo handler itself; if it already matches, the handler is called directly
        /// so the chart still redraws at that step.
        /// </summary>
        void IGraphWorkspaceTimeStepAware.SetWorkspaceTimeStep(int timeStep)
        {
            if (timeStep < 0 || timeStep >= cmbTime.Items.Count) return;
            if (cmbTime.SelectedIndex != timeStep)
            {
                cmbTime.SelectedIndex = timeStep;
                return;
            }
            cmbTime_SelectedIndexChanged(cmbTime, EventArgs.Empty);
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. Everything the rebuild would wipe is
        /// captured before any control is touched: asset order, checked asset names, the parameter
        /// and the checked comparison scenarios.
        /// </summary>
        Task IGraphWorkspaceDocument.RefreshWorkspaceDataAsync()
        {
            // This refresh rebuilds the checked-list and tree controls. Keep user
            // selections while their controls are inert.
            var assetSelection = lstAssets.Items.Cast<object>()
                .Select(item => Convert.ToString(item))
                .Where(item => !string.IsNullOrEmpty(item))
                .ToList();
            // Matching is case-insensitive, so a node ID whose case differs after the reload still
            // counts as checked.
            var checkedAssets = new HashSet<string>(
                lstAssets.CheckedItems.Cast<object>()
                    .Select(item => Convert.ToString(item))
                    .Where(item => !string.IsNullOrEmpty(item)),
                StringComparer.OrdinalIgnoreCase);
            string parameter = cmbParameter.Text;
            // Grey nodes mark the current scenario, which PopulateTree always checks. They are
            // left out so that only the extra comparison scenarios are restored.
            var scenarioSelection = treeScenario.Nodes.Count < 1
                ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                : new HashSet<string>(GetAllNodes(treeScenario.Nodes[0])
                    .Where(node => node.Checked && node.ForeColor != SystemColors.GrayText)
                    .Select(node => node.Name), StringComparer.OrdinalIgnoreCase);
            // Uses the model's active time step, not this form's old selection, so the graph
            // follows the rest of the workspace.
            int timeStep = ModelWrapper.GetActiveTimeStep();
            // Suppresses the list and time handlers while controls change. The finally clause
            // clears the flag even if a reload step throws.
            m_bInit = true;
            try
            {
            // The active scenario may have changed since the form was opened. Both the output path
            // and the time list follow this value.
            m_sScenario = AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario ?? string.Empty;
            PopulateTimeCombo(cmbTime);
            PopulateTree();
            if (treeScenario.Nodes.Count > 0)
            {
                var pNodeList = GetAllNodes(treeScenario.Nodes[0]);
                foreach (var item in pNodeList)
                    if (item.ForeColor != SystemColors.GrayText && scenarioSelection.Contains(item.Name))
                        item.Checked = true;
            }
            // The time step is applied only when it exists in the rebuilt list. Otherwise the
            // combo keeps whatever PopulateTimeCombo selected.
            if (timeStep >= 0 && timeStep < cmbTime.Items.Count)
                cmbTime.SelectedIndex = timeStep;
            // Math.Max turns -1 from an empty combo into step 0.
            m_nTimeStep = Math.Max(0, cmbTime.SelectedIndex);
            // PopulateList contains no await, so it finishes here before the next line runs. It
            // re-reads output in the previous asset order, drops nodes that are inactive or
            // unreadable, and checks every item it adds.
            PopulateList(assetSelection);
            // PopulateList rebuilds the parameter items from the output keys, so the earlier
            // parameter text is selected again only afterwards.
            WinControl.SelectComboItem(cmbParameter, parameter, "");
            // Re-applies the earlier check marks. Any node that was not checked before, including
            // one not in the snapshot, ends up unchecked.
            for (int i = 0; i < lstAssets.Items.Count; i++)
            {
                string item = Convert.ToString(lstAssets.Items[i]);
                lstAssets.SetItemChecked(i, checkedAssets.Contains(item ?? string.Empty));
            }
            // A saved range is reused only when it is valid. Example: min 10 and max 5 fall back
            // to automatic scaling.
            bool bSetRange = m_bSetRange && m_rRangeMax > m_rRangeMin;
            RefreshChart(bSetRange, m_rRangeMax, m_rRangeMin);
                NotifyWorkspacePresentationChanged();
            }
            finally
            {
                m_bInit = false;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Routes the workspace close through the same one-time cleanup as FormClosing.
        /// </summary>
        void IGraphWorkspaceDocument.OnWorkspaceClosing() => ApplyCloseState();

        /// <summary>
        /// Builds the same settings btnSave stores, minus the chart layout. The asset type is fixed
        /// to JUNCTION and the ID left empty because the node list carries the identities.
        /// Scenarios are the checked, non-current tree nodes.
        /// </summary>
        public GraphInfo CaptureWorkspaceGraphInfo()
        {
            return new GraphInfo
            {
                GraphType = GraphType.SURGE_PROFILE,
                AssetType = (int)AssetIDType.JUNCTION,
                AssetId = string.Empty,
                AssetList = lstAssets.Items.Cast<object>()
                    .Select(item => Convert.ToString(item))
                    .Where(id => !string.IsNullOrWhiteSpace(id))
                    .ToList(),
                Parameter = cmbParameter.Text,
                StartNode = txtStartNode.Text,
                EndNode = txtEndNode.Text,
                NodeLabelFld = chkNodeLabel.Checked ? "ID" : string.Empty,
                LinkIDLabel = chkLinkIDLabel.Enabled && chkLinkIDLabel.Checked,
                LinkLabelFld = cmbPipeClassField.Enabled ? cmbPipeClassField.Text : string.Empty,
                SurgeRange = chkRange.Checked,
                ReferenceLinks = m_pSurgeLinks,
                Options = GraphOptionPersistence.Capture(
                    chart, m_bAbsoluteValue, m_pGraphOptions, includeTitles: false),
                Scenarios = treeScenario.Nodes.Count < 1
                    ? new List<string>()
                    : GetAllNodes(treeScenario.Nodes[0])
                        .Where(node => node.Checked
                            && node.ForeColor != SystemColors.GrayText
                            && !string.IsNullOrWhiteSpace(node.Name))
                        .Select(node => node.Name)
                        .ToList()
            };
        }

        /// <summary>
        /// Raised whenever caption-relevant state changes, so the host can retitle the tab.
        /// </summary>
        private void NotifyWorkspacePresentationChanged()
        {
            WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Joins the active scenario with every checked tree node name and removes case-insensitive
        /// duplicates. Example: active S1, with S1 (current) and S2 checked, gives "S1, S2".
        /// </summary>
        private string GetWorkspaceScenarioCaption()
        {
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(m_sScenario)) parts.Add(m_sScenario);
            if (treeScenario.Nodes.Count > 0)
                parts.AddRange(GetAllNodes(treeScenario.Nodes[0])
                    .Where(node => node.Checked && !string.IsNullOrWhiteSpace(node.Name))
                    .Select(node => node.Name));
            return string.Join(", ", parts.Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reopens a saved graph in this order: options, time step, controls, units, the node list
        /// read from output, scenario checks, labels, links, then one chart refresh. It returns
        /// false when the registry or model is missing or the saved asset list is empty.
        /// </summary>
        public async Task<bool> InitAsync(GraphInfo pGraphInfo)
        {
            m_pGraphOptions = GraphOptionPersistence.Restore(
                pGraphInfo, AssetService.GetInstance().AssetRegInfo);
            // Copies the restored absolute-value flag into the field that the options dialog and
            // CaptureWorkspaceGraphInfo read.
            m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;

            // 保存创建图表时的时间步，因为在init control 阶段会刷新scenario combobox而导致时间发生变化
            int nTimeStep = ModelWrapper.GetActiveTimeStep();

            m_bInit = true;
            m_nTimeStep = nTimeStep;
            if (!await InitControlAsync()) return false;

            // Units must be set before PopulateList, because they are passed to every surge output
            // read.
            m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
            m_nPressureUnit = ModelService.GetInstance().GetPressureUnit();

            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return false;

            List<string> pAssetList = pGraphInfo.AssetList;
            // With no saved nodes there is nothing to plot, so the user is warned and init fails.
            if (pAssetList == null || pAssetList.Count < 1)
            {
                ServiceModule.ShowMsg("No assets selected in surge profile graph.", MessageCategory.Warning);
                return false;
            }

            // Restores comparison scenarios by tree node Name, with case-sensitive List.Contains.
            // Nodes already checked and the grey current node are skipped.
            if (pGraphInfo.Scenarios != null && pGraphInfo.Scenarios.Count > 0)
            {
                if (treeScenario.Nodes.Count > 0)
                {
                    var pNodeList = GetAllNodes(treeScenario.Nodes[0]);
                    foreach (var item in pNodeList)
                    {
                        if (item.Checked)
                        {
                            continue;
                        }

                        if (item.ForeColor == SystemColors.GrayText)
                        {
                            continue;
                        }

                        var sItem = item.Name;
                        if (string.IsNullOrEmpty(sItem))
                        {
                            continue;
                        }

                        if (pGraphInfo.Scenarios.Contains(sItem))
                        {
                            item.Checked = true;
                        }
                    }
                }
            }

            // Setting these boxes raises TextChanged, which notifies the workspace of the new
            // caption.
            txtStartNode.Text = pGraphInfo.StartNode;
            txtEndNode.Text = pGraphInfo.EndNode;

            if (!string.IsNullOrEmpty(pGraphInfo.NodeLabelFld))
            {
                chkNodeLabel.Checked = true;
            }
            else
            {
                chkNodeLabel.Checked = false;
            }

            lstAssets.Items.Clear();
            foreach (var item in pAssetList)
            {
                lstAssets.Items.Add(item);
            }

            // PopulateList clears the items just added and re-adds, in saved order, only the nodes
            // that are active in the model and whose surge output reads successfully.
            PopulateList(pAssetList);

            // The parameter is selected after PopulateList because PopulateList replaces the
            // parameter items.
            WinControl.SelectComboItem(cmbParameter, pGraphInfo.Parameter, "");

            // Saved links feed the link labels; CheckLinkLabelStatus below enables the label
            // controls only when there are links.
            m_pSurgeLinks = pGraphInfo.ReferenceLinks;
            chkLinkIDLabel.Checked = pGraphInfo.LinkIDLabel;
            // If this changes the selection, the combo handler reloads the pipe descriptions and
            // redraws.
            WinControl.SelectComboItem(cmbPipeClassField, pGraphInfo.LinkLabelFld, "");
            CheckLinkLabelStatus();
            // A change here redraws through chkRange_CheckedChanged. The explicit RefreshChart
            // below covers the case where the value is unchanged.
            chkRange.Checked = pGraphInfo.SurgeRange;

            RefreshChart();

            m_bInit = false;

            return true;
        }

        /// <summary>
        /// Opens a blank profile. Optional graph info supplies only the options and the start and
        /// end text. m_pOutputs is set to an empty list so later lookups by ID find nothing instead
        /// of failing.
        /// </summary>
        public async Task<bool> InitEmptyAsync(GraphInfo pGraphInfo = null)
        {
            m_bInit = true;
            try
            {
                m_pGraphOptions = GraphOptionPersistence.Restore(
                    pGraphInfo, AssetService.GetInstance().AssetRegInfo);
                m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;
                m_nTimeStep = ModelWrapper.GetActiveTimeStep();
                if (!await InitControlAsync()) return false;

                m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
                m_nPressureUnit = ModelService.GetInstance().GetPressureUnit();
                m_pOutputs = new List<SurgeProfileData>();
                lstAssets.Items.Clear();
                chart.Series.Clear();
                txtStartNode.Text = pGraphInfo?.StartNode ?? string.Empty;
                txtEndNode.Text = pGraphInfo?.EndNode ?? string.Empty;
                Text = "Surge Profile";
                NotifyWorkspacePresentationChanged();
                return true;
            }
            finally
            {
                m_bInit = false;
            }
        }

        /// <summary>
        /// Fills the label-field combo from the pipe layer's fields. A blank first entry means no
        /// pipe label, and the geometry field "Shape" is excluded. The method needs an active map
        /// view and returns false without one.
        /// </summary>
        private async Task<bool> PopulatePipeClassFields()
        {
            if (MapView.Active == null) return false;

            cmbPipeClassField.Items.Clear();

            FeatureLayer pLayer = AssetModule.GetPipeLayer();
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could not find pipe layer.", MessageCategory.Warning);
                return false;
            }

            cmbPipeClassField.Items.Add("");
            IReadOnlyList<Field> oList = await LayerWrapper.GetFields(pLayer);
            foreach (Field fld in oList)
            {
                if (fld.Name != "Shape")
                {
                    cmbPipeClassField.Items.Add(fld.Name);
                }
            }

            // Selecting the blank entry raises the combo handler. PopulatePipeClassValues clears
            // the descriptions and returns early on the blank field, and then the chart redraws.
            if (cmbPipeClassField.Items.Count > 0) cmbPipeClassField.SelectedIndex = 0;
            return true;
        }

        /// <summary>
        /// Shared setup for all init paths. It fails only when registration info is missing; the
        /// result of the pipe-field load is ignored. Head and Pressure are placeholders until
        /// PopulateList replaces them with keys from the output.
        /// </summary>
        private async Task<bool> InitControlAsync()
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return false;
            // ??= keeps any options the caller already restored and creates defaults only when
            // none exist.
            m_pGraphOptions ??= GraphOptionInfo.FromSavedOrDefaults(null, pAssetReginfo);
            m_sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            PopulateTimeCombo(cmbTime);
            PopulateTree();

            cmbParameter.Items.Clear();
            cmbParameter.Items.Add("Head");
            cmbParameter.Items.Add("Pressure");
            cmbParameter.SelectedIndex = 0;

            // Setting these check boxes raises their handlers, which call RefreshChart. With an
            // empty list, RefreshChart clears the series and returns early.
            chkNodeLabel.Checked = true;
            chkRange.Checked = true;
            await PopulatePipeClassFields();
            return true;
        }

        /// <summary>
        /// Builds time labels from the surge output header as start + step × (i − 1), rounded to 5
        /// decimals. Example: start 0, step 0.25 and 4 times give 0, 0.25, 0.5, 0.75. The parameter
        /// shadows the cmbTime field.
        /// </summary>
        private void PopulateTimeCombo(ToolStripComboBox cmbTime)
        {
            if (ModelService.GetInstance() == null) return;
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;

            // Stores the old index plus one so that 0 means nothing was selected.
            var nOldIndex = cmbTime.SelectedIndex + 1;
            cmbTime.Items.Clear();

            // Reads the registry's active scenario directly, not m_sScenario, so this works before
            // m_sScenario is set.
            string sScenario = pAssetReginfo.ActiveScenario;
            double rStartTime = 0;
            double rStepTime = 0;
            Int64 nTimes = 0;
            string sErrMessage = "";

            //如果_0020.surgeout文件不存在，这里会by pass。等需要刷新的时候重新填充
            bool bOk = SurgeUtl.ReadSurgeOutputTimeInfo(sScenario, ref rStartTime, ref rStepTime, ref nTimes, ref sErrMessage);
            // When the header cannot be read, or reports no times, the combo is left empty. The
            // items were already cleared above.
            if (!bOk)
            {
                return;
            }

            if (nTimes <= 0)
            {
                return;
            }

            for (Int64 i = 1; i <= nTimes; i++)
            {
                double rTime = rStartTime + rStepTime * (i - 1);
                rTime = Math.Round(rTime, 5); //取小数位数5
                string sStep = rTime.ToString();
                cmbTime.Items.Add(sStep);
            }

            // Keeps the old index only when it is at least two below the last index; otherwise it
            // selects 0. Example with 4 items: old index 1 is kept, while old index 2 resets to 0.
            if (nOldIndex > 0 && cmbTime.Items.Count > 0 && nOldIndex < cmbTime.Items.Count - 1)
                cmbTime.SelectedIndex = nOldIndex - 1;
            else if (cmbTime.Items.Count > 0)
                cmbTime.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds a checkable tree rooted at Base. The active scenario is greyed, checked and
        /// suffixed "(Current)". The BeforeCheck and BeforeSelect handlers block changes to it, and
        /// RefreshChart skips it because its data comes from m_pOutputs. If no scenarios exist, the
        /// method returns before clearing, so the tree keeps its old nodes.
        /// </summary>
        private void PopulateTree()
        {
            // scenarios list
            List<ScenarioInfo> pScenarios = AssetService.GetInstance().GetScenarioInfos();
            if (pScenarios == null || pScenarios.Count < 1) return;

            string sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            treeScenario.Nodes.Clear();
            treeScenario.CheckBoxes = true;

            var pNode = new TreeNode
            {
                Name = "Base",
                Text = "Base"
            };
            // An empty active scenario name or "BASE" in any case makes the Base root the current
            // node.
            if (string.IsNullOrEmpty(sActiveScenario) ||
                sActiveScenario.ToUpper() == "BASE")
            {
                pNode.ForeColor = SystemColors.GrayText;
                pNode.Checked = true;
                pNode.Text = "Base (Current)";
            }

            treeScenario.Nodes.Add(pNode);

            // Top-level scenarios are those whose Parenent is Base, compared case-insensitively.
            List<ScenarioInfo> pList = pScenarios.Where(p => p.Parenent.ToUpper() == "BASE").ToList();
            if (pList.Count < 1) return;
            AddBranchNodes(pScenarios, pList, pNode, sActiveScenario);
            treeScenario.ExpandAll();
        }

        /// <summary>
        /// Adds each scenario under its parent and then recurses into its children, depth first.
        /// Entries with blank names are skipped along with their subtree, since their children are
        /// never looked up.
        /// </summary>
        private void AddBranchNodes(List<ScenarioInfo> pAllScenarios, List<ScenarioInfo> pList, TreeNode pParentNode,
            string sActiveScenario)
        {
            foreach (ScenarioInfo pChildScenario in pList)
            {
                string sName = pChildScenario.Name;
                if (string.IsNullOrEmpty(sName))
                {
                    continue;
                }

                var pNode = new TreeNode
                {
                    Name = sName,
                    Text = sName
                };
                if (!string.IsNullOrEmpty(sActiveScenario) &&
                    sName.ToUpper() == sActiveScenario.ToUpper())
                {
                    pNode.ForeColor = SystemColors.GrayText;
                    pNode.Checked = true;
                    pNode.Text = sName + " (Current)";
                }

                pParentNode.Nodes.Add(pNode);


                // Children are found by comparing Parenent with this scenario's name, ignoring
                // case.
                List<ScenarioInfo> pList_1 = pAllScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper())
                    .ToList();
                if (pList_1 == null || pList_1.Count < 1)
                {
                    continue;
                }

                AddBranchNodes(pAllScenarios, pList_1, pNode, sActiveScenario);
            }
        }

        /// <summary>
        /// Opens the profile from the current map selection, plotted in the order the selection
        /// returns the IDs. The time step is applied after InitControlAsync because
        /// PopulateTimeCombo resets the combo. m_bInit keeps the combo handler from redrawing at
        /// that point.
        /// </summary>
        public async Task<bool> InitAsync(int nTimeStep)
        {
            m_bInit = true;

            m_nTimeStep = nTimeStep;
            if (!await InitControlAsync()) return false;

            m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
            m_nPressureUnit = ModelService.GetInstance().GetPressureUnit();

            if (nTimeStep >= 0 && nTimeStep < cmbTime.Items.Count)
                cmbTime.SelectedIndex = nTimeStep;

            List<string> pNodeIDList = await ModelWrapper.GetSelectionIDListAsync(true);

            PopulateList(pNodeIDList);
            CheckLinkLabelStatus();
            RefreshChart();

            Text = "Surge Profile";

            m_bInit = false;
            return true;
        }

        /// <summary>
        /// Walks the checked list items in order and gives each matching profile a cumulative
        /// straight-line distance from the first node. Example: nodes at (0,0), (3,4) and (3,10)
        /// get 0, 5 and 11. When link labels are on, it also adds one label point per link joining
        /// consecutive nodes. Returns null for an empty list.
        /// </summary>
        private List<SurgeProfileData> CalculateDistance(string sParameter, int nTimeStep,
            ref List<TSPoint> pLinkPoints)
        {
            if (lstAssets.Items.Count < 1) return null;
            bool bLinkIDLabel = chkLinkIDLabel.Enabled && chkLinkIDLabel.Checked;
            bool bLinkLabelFld = cmbPipeClassField.Enabled && !string.IsNullOrEmpty(cmbPipeClassField.Text);

            var pList = new List<SurgeProfileData>();
            MapPoint pLastPoint = null;
            double rDist = 0;
            string sLastID = "";
            float nLastValue = 0;

            for (int i = 0; i < lstAssets.Items.Count; i++)
            {
                // Unchecked nodes are skipped entirely, so the distance runs straight from one
                // checked neighbour to the next.
                if (lstAssets.GetItemCheckState(i) != CheckState.Checked) continue;

                string sID = lstAssets.Items[i].ToString();
                if (string.IsNullOrEmpty(sID)) continue;

                SurgeProfileData pProfile = m_pOutputs.FirstOrDefault(p => p.AssetID == sID);
                if (pProfile == null) continue;

                // Writes the parameter and time step onto the shared m_pOutputs entry before its
                // ProfileValue is read below and by the chart series.
                pProfile.Parameter = sParameter;
                pProfile.TimeStep = nTimeStep;

                if (pLastPoint == null)
                {
                    // No spatial reference is given, so distances are planar in map coordinates,
                    // which matches the "Map Units" axis title.
                    pLastPoint = MapPointBuilderEx.CreateMapPoint(pProfile.X, pProfile.Y, null);
                    pProfile.Distance = 0;
                }
                else
                {
                    var pPoint = MapPointBuilderEx.CreateMapPoint(pProfile.X, pProfile.Y, null);
                    double rLen = GeometryEngine.Instance.Distance(pLastPoint, pPoint);
                    if (bLinkIDLabel || bLinkLabelFld)
                    {
                        if (m_pSurgeLinks != null)
                        {
                            // The link is matched by both endpoints in either direction. The first
                            // match in m_pSurgeLinks is used.
                            Link pLink = m_pSurgeLinks.FirstOrDefault(p =>
                                (p.FromNodeId == sLastID || p.ToNodeId == sLastID) &&
                                (p.FromNodeId == sID || p.ToNodeId == sID));
                            if (pLink != null)
                            {
                                if (pLinkPoints == null)
                                    pLinkPoints = new List<TSPoint>();
                                // The label sits midway along the segment at the mean of the two
                                // node values. Example: rDist 5, segment 6, values 40 and 50 give
                                // the point (8, 45).
                                var pTSPoint = new TSPoint(rDist + 0.5 * rLen, 0.5 * (nLastValue + pProfile.ProfileValue));
                                if (bLinkIDLabel)
                                    pTSPoint.ID = pLink.AssetId;
                                if (bLinkLabelFld)
                                {
                                    // With both options on, the label reads "ID: description".
                                    if (!string.IsNullOrEmpty(pTSPoint.ID))
                                        pTSPoint.ID += ": ";
                                    pTSPoint.ID += pLink.Description;
                                }

                                pLinkPoints.Add(pTSPoint);
                            }
                        }
                    }

                    rDist += rLen;
                    pProfile.Distance = rDist;
                    pLastPoint = pPoint;
                }

                sLastID = sID;
                nLastValue = pProfile.ProfileValue;
                pList.Add(pProfile);
            }

            return pList;
        }

        /// <summary>
        /// Builds a comparison line for another scenario. Each node keeps its distance, Y is
        /// overwritten with that scenario's value at the time step, and the chart binds to "Y".
        /// Nodes with no series, too few time rows or no such key are dropped, so this line can
        /// have fewer points than the main one.
        /// </summary>
        private List<SurgeProfileData> GetDatapoints(string sScenario, List<SurgeProfileData> pNodeData, int nTimeStep,
            string sParameter)
        {
            var pList = new List<SurgeProfileData>();

            foreach (var pItem in pNodeData)
            {
                var pData = new SurgeProfileData();
                pData.AssetID = pItem.AssetID;
                pData.AssetType = pItem.AssetType;
                pData.Distance = pItem.Distance;
                pData.X = pItem.X;
                pData.Y = pItem.Y;

                var rStepTime = 0.0;
                var rStartTime = 0.0;
                int nFlowPrecision = 2;
                int nOutputPrecision = 2;

                // The output file is read for each node on every refresh. The returned step and
                // start times are not used.
                List<Dictionary<string, float>> oList = SurgeUtl.ReadSurgeOutputTSData(sScenario, pItem.AssetType, pItem.AssetID, 0, pItem.Elevation, ref rStepTime,
                    ref rStartTime, m_nFlowUnit, m_nPressureUnit, nFlowPrecision, nOutputPrecision, true);

                if (oList == null || oList.Count < 1)
                {
                    continue;
                }

                if (oList.Count <= nTimeStep)
                {
                    continue;
                }

                if (!oList[nTimeStep].ContainsKey(sParameter))
                {
                    continue;
                }

                pData.Y = oList[nTimeStep][sParameter];
                pList.Add(pData);
            }

            return pList;
        }

        /// <summary>
        /// Rebuilds every series. The elevation area is drawn for Head only, then dotted comparison
        /// lines, the max/min envelope only when no comparison line was drawn, the main profile,
        /// and the link labels. Axes are set last. bSetRange fixes the Y range; otherwise scaling
        /// is automatic.
        /// </summary>
        private void RefreshChart(bool bSetRange = false, double rMax = 0, double rMin = 0)
        {
            chart.Series.Clear();

            var pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            OptionQuality pOptionQuality = null;
            if (pWaterModelInfo != null) pOptionQuality = pWaterModelInfo.OptionQuality;

            string unit = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, cmbParameter.Text, pOptionQuality);

            // An empty list or a result with no checked nodes leaves the chart empty, because the
            // series were already cleared.
            if (lstAssets.Items.Count < 1) return;

            List<TSPoint> pLinkPoints = null;
            List<SurgeProfileData> pList = CalculateDistance(cmbParameter.Text, m_nTimeStep, ref pLinkPoints);
            if (pList == null || pList.Count < 1) return;

            // Used only in series names, so an unnamed active scenario shows as "Base".
            var sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sActiveScenario))
                sActiveScenario = "Base";

            if (cmbParameter.Text == "Head")
            {
                // Draws the ground line under the head curve by binding to each node's Elevation.
                var oElevSeries = new Series("Elevation", ViewType.Area);
                oElevSeries.DataSource = pList;
                chart.Series.Add(oElevSeries);
                oElevSeries.ArgumentScaleType = ScaleType.Numerical;
                oElevSeries.ArgumentDataMember = "Distance";
                oElevSeries.ValueScaleType = ScaleType.Numerical;
                oElevSeries.ValueDataMembers.AddRange("Elevation");
                oElevSeries.View.Color = Color.SaddleBrown;
            }

            // Adds a dotted line for each checked, non-grey scenario that has a model run file on
            // disk. bScenarioExist records whether at least one was drawn.
            var bScenarioExist = false;
            if (treeScenario.Nodes.Count > 0)
            {
                var pNodeList = GetAllNodes(treeScenario.Nodes[0]);
                foreach (var item in pNodeList)
                {
                    if (!item.Checked)
                    {
                        continue;
                    }

                    if (item.ForeColor == SystemColors.GrayText) continue;

                    var sItem = item.Name;
                    if (string.IsNullOrEmpty(sItem))
                    {
                        continue;
                    }

                    string sRunFile = AssetService.GetInstance().GetModelRunPath(sItem, true);
                    if (!File.Exists(sRunFile))
                    {
                        continue;
                    }

                    List<SurgeProfileData> pList2 = GetDatapoints(sItem, pList, m_nTimeStep, cmbParameter.Text);
                    if (pList2 == null || pList2.Count < 1) continue;

                    // Series names combine the parameter and the scenario, for example "Head
                    // (S2)".
                    var oSeries2 = new Series(cmbParameter.Text + " (" + sItem + ")", ViewType.ScatterLine);
                    oSeries2.DataSource = pList2;
                    chart.Series.Add(oSeries2);
                    oSeries2.ArgumentScaleType = ScaleType.Numerical;
                    oSeries2.ArgumentDataMember = "Distance";
                    oSeries2.ValueScaleType = ScaleType.Numerical;
                    oSeries2.ValueDataMembers.AddRange("Y");
                    oSeries2.LabelsVisibility = DefaultBoolean.False;
                    ((LineSeriesView)oSeries2.View).LineStyle.DashStyle = DashStyle.Dot;
                    bScenarioExist = true;
                }
            }

            // no scenario checked, need to draw base result
            if (!bScenarioExist && chkRange.Checked)
            {
                // The envelope binds to the node summary maxima and minima. Head uses the head
                // fields, and any other parameter uses the pressure fields.
                var oMaxSeries = new Series("Max. " + cmbParameter.Text + " (" + sActiveScenario + ")", ViewType.ScatterLine);
                oMaxSeries.DataSource = pList;
                chart.Series.Add(oMaxSeries);
                oMaxSeries.ArgumentScaleType = ScaleType.Numerical;
                oMaxSeries.ArgumentDataMember = "Distance";
                oMaxSeries.ValueScaleType = ScaleType.Numerical;
                if (cmbParameter.Text == "Head")
                    oMaxSeries.ValueDataMembers.AddRange("MaxHead");
                else
                    oMaxSeries.ValueDataMembers.AddRange("MaxPressure");
                oMaxSeries.View.Color = Color.Pink;

                var oMinSeries = new Series("Min. " + cmbParameter.Text + " (" + sActiveScenario + ")", ViewType.ScatterLine);
                oMinSeries.DataSource = pList;
                chart.Series.Add(oMinSeries);
                oMinSeries.ArgumentScaleType = ScaleType.Numerical;
                oMinSeries.ArgumentDataMember = "Distance";
                oMinSeries.ValueScaleType = ScaleType.Numerical;
                if (cmbParameter.Text == "Head")
                    oMinSeries.ValueDataMembers.AddRange("MinHead");
                else
                    oMinSeries.ValueDataMembers.AddRange("MinPressure");
                oMinSeries.View.Color = Color.LightGreen;
            }

            // The main profile for the active scenario, bound to ProfileValue, which
            // CalculateDistance prepared for the current parameter and step.
            var oSeries3 = new Series(cmbParameter.Text + " (" + sActiveScenario + ")", ViewType.ScatterLine);
            oSeries3.DataSource = pList;
            chart.Series.Add(oSeries3);
            oSeries3.ArgumentScaleType = ScaleType.Numerical;
            oSeries3.ArgumentDataMember = "Distance";
            oSeries3.ValueScaleType = ScaleType.Numerical;
            oSeries3.ValueDataMembers.AddRange("ProfileValue");
            oSeries3.View.Color = Color.Blue;
            if (chkNodeLabel.Checked)
            {
                oSeries3.LabelsVisibility = DefaultBoolean.True;
                // Node labels show each point's AssetID.
                oSeries3.Label.TextPattern = "{AssetID}";
            }

            ((LineSeriesView)oSeries3.View).MarkerVisibility = DefaultBoolean.True;
            ((LineSeriesView)oSeries3.View).PointMarkerOptions.Kind = MarkerKind.Circle;
            ((LineSeriesView)oSeries3.View).PointMarkerOptions.Size = 5;

            // Uses the same conditions as CalculateDistance. pLinkPoints can still be null when no
            // consecutive pair matched a link.
            var bExist = (chkLinkIDLabel.Enabled && chkLinkIDLabel.Checked) ||
                         (cmbPipeClassField.Enabled && !string.IsNullOrEmpty(cmbPipeClassField.Text));

            if (bExist)
            {
                string sText = "";
                var oSeries4 = new Series(sText, ViewType.Point);
                oSeries4.DataSource = pLinkPoints;
                chart.Series.Add(oSeries4);
                oSeries4.ArgumentScaleType = ScaleType.Numerical;
                oSeries4.ArgumentDataMember = "X";
                oSeries4.ValueScaleType = ScaleType.Numerical;
                oSeries4.ValueDataMembers.AddRange("Y");
                oSeries4.LabelsVisibility = DefaultBoolean.True;
                oSeries4.Label.TextPattern = sText + "{ID}";
                ((PointSeriesView)oSeries4.View).Color = Color.LightBlue;
            }

            if (chart.Series.Count < 1) return;

            // Axis settings are applied only after at least one series exists. The diagram is cast
            // to XYDiagram because every series added here uses an XY view.
            var diagram = (XYDiagram)chart.Diagram;
            diagram.AxisX.Title.Visibility = DefaultBoolean.True;
            diagram.AxisX.Title.Alignment = StringAlignment.Center;
            diagram.AxisX.Title.Text = "Distance" + " (Map Units)";
            diagram.AxisY.Title.Visibility = DefaultBoolean.True;
            diagram.AxisY.Title.Alignment = StringAlignment.Center;
            diagram.AxisY.Title.Text = WaterModelInfo.GetParameterTitle(cmbParameter.Text, pOptionQuality) +
                                       (string.IsNullOrEmpty(unit) ? "" : " (" + unit + ")");
            // chkShowZero is hidden in the designer, so this follows its default state unless it
            // is changed in code.
            diagram.AxisY.WholeRange.AlwaysShowZeroLevel = chkShowZero.Checked;
            diagram.EnableAxisXZooming = true;

            if (bSetRange)
            {
                diagram.AxisY.WholeRange.MaxValue = rMax;
                diagram.AxisY.WholeRange.MinValue = rMin;
            }
            else
            {
                diagram.AxisY.WholeRange.Auto = true;
            }
        }

        /// <summary>
        /// Returns the root followed by all descendants in preorder. Callers pass Nodes[0], the
        /// Base root.
        /// </summary>
        private List<TreeNode> GetAllNodes(TreeNode root)
        {
            var nodes = new List<TreeNode>();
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
        /// Selects the highlighted node on the map and loads its properties into the property
        /// window. It needs a matching entry in m_pOutputs for the asset type.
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

            SurgeProfileData pItem = m_pOutputs.FirstOrDefault(p => p.AssetID == sID);
            if (pItem == null) return;

            Feature pFeature = await AssetModule.SelectAssetByID(pItem.AssetType, sID, true);
            if (pFeature != null)
                await DocWinProperty.Instance.ReadAssetData(pItem.AssetType, sID, pFeature,
                    AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)AssetIDType.JUNCTION).LayerName);
        }

        /// <summary>
        /// A changed parameter drops the fixed Y range, because that range was set for the previous
        /// parameter's values.
        /// </summary>
        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_bSetRange = false;
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }

        /// <summary>
        /// The grey current scenario cannot be selected.
        /// </summary>
        private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }

        /// <summary>
        /// Blocks unchecking the grey current scenario, so its check mark always stays on.
        /// </summary>
        private void treeScenario_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }

        /// <summary>
        /// This also fires when code sets Checked during a restore, so each restored scenario
        /// triggers its own redraw.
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
        /// A right click opens the options dialog with the chart's current options. pOption.Max and
        /// Min are read after the dialog closes. Changing the absolute-value flag rebuilds the
        /// chart; otherwise only the Y range is set. The range is stored for later redraws either
        /// way.
        /// </summary>
        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;

            var diagram = (XYDiagram)chart.Diagram;
            if (diagram == null) return;

            var pOption = GraphOptionPersistence.Capture(
                chart, m_bAbsoluteValue, m_pGraphOptions, includeTitles: false);
            frmAssetGraphOptions pForm = new frmAssetGraphOptions();
            if (!pForm.Init(pOption, m_bAbsoluteValue, true)) return;
            pForm.ShowDialog(this);
            if (!pForm.m_bOK) return;

            // The options are copied, so later edits to pOption do not change the stored options.
            m_pGraphOptions = pOption.Copy();

            if (m_bAbsoluteValue != pForm.m_bAbsoluteValue)
            {
                m_bAbsoluteValue = pForm.m_bAbsoluteValue;
                RefreshChart(true, pOption.Max, pOption.Min);
            }
            else
            {
                diagram.AxisY.WholeRange.MaxValue = pOption.Max;
                diagram.AxisY.WholeRange.MinValue = pOption.Min;
            }

            m_rRangeMin = pOption.Min;
            m_rRangeMax = pOption.Max;
            m_bSetRange = true;
        }

        /// <summary>
        /// Applies a fixed Y range with zero side margin, so the axis ends exactly at the given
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

        /// <summary>
        /// Loads nodes from the scenario's .surgeout file in filter order. Each ID is looked up as
        /// a junction, then a tank, then a reservoir. Inactive nodes and read failures are skipped,
        /// the latter with a warning. The parameter list is then rebuilt from the output keys. If
        /// the file or model is missing, it returns before m_pOutputs is reset.
        /// </summary>
        private async void PopulateList(
            List<string> pSelectionFilter = null)
        {
            lstAssets.Items.Clear();

            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(m_sScenario);
            // The surge file sits beside the model output. Example: model.out becomes
            // model.surgeout. Replace changes every occurrence of ".out" in the path.
            sOutputFile = sOutputFile.Replace(".out", ".surgeout");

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

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // For each member of selection set, get output value

            m_pOutputs = new List<SurgeProfileData>();
            string sErrMessage = "";
            int nCounter = 0;
            var result = new List<Dictionary<string, float>>();
            double rStartTime = 0;
            double rStepTime = 0;
            Dictionary<string, Junction> pJunctionDict = pModelInfo.GetJunctionDictionary();
            Dictionary<string, Tank> pTankDict = pModelInfo.GetTankDictionary();
            Dictionary<string, Reservoir> pResDict = pModelInfo.GetReservoirDictionary();

            // With no filter the list and m_pOutputs are left empty, and the parameter combo keeps
            // its old items.
            if (pSelectionFilter == null || pSelectionFilter.Count < 1)
            {
                return;
            }

            // IDs not found in any of the three dictionaries are skipped without a message.
            foreach (var sID in pSelectionFilter)
            {

                if (pJunctionDict.ContainsKey(sID))
                {
                    var pAsset = pJunctionDict[sID];
                    if (pAsset != null)
                    {
                        if (!pAsset.Active)
                        {
                            continue;
                        }

                        // This path passes the registry's flow and output precision and unit
                        // infos. AddOutput passes 2, 2 and null instead.
                        if (!ModelService.GetInstance().ReadSurgeOutputTSData(sOutputFile, (int)AssetIDType.JUNCTION,
                                pAsset.AssetId,
                                0, pAsset.Elevation, ref result, ref sErrMessage, ref rStepTime, ref rStartTime,
                                m_nFlowUnit, m_nPressureUnit, pRegInfo.FlowPrecision, pRegInfo.OutputPrecision,
                                pRegInfo.WaterUnitInfos))
                        {
                            ServiceModule.ShowMsg(sID + ": " + sErrMessage, MessageCategory.Warning);
                            continue;
                        }

                        nCounter++;
                        var pProfile = new SurgeProfileData();
                        pProfile.AssetID = sID;
                        pProfile.AssetType = (int)AssetIDType.JUNCTION;
                        pProfile.X = pAsset.X;
                        pProfile.Y = pAsset.Y;
                        pProfile.Elevation = pAsset.Elevation;
                        pProfile.MaxHead = pAsset.SMaxHead;
                        pProfile.MinHead = pAsset.SMinHead;
                        pProfile.AvgHead = pAsset.SAvgHead;
                        // Pressures come from the surge head summary through the asset's own
                        // GetPressure conversion.
                        pProfile.MaxPressure = pAsset.GetPressure(pAsset.SMaxHead);
                        pProfile.MinPressure = pAsset.GetPressure(pAsset.SMinHead);
                        pProfile.AvgPressure = pAsset.GetPressure(pAsset.SAvgHead);

                        pProfile.OutputPoints = result;
                        m_pOutputs.Add(pProfile);
                        lstAssets.Items.Add(sID);
                        // nCounter counts successful adds, so it is the index of the item just
                        // appended. Checking it raises ItemCheck, which queues a redraw only when
                        // m_bInit is false.
                        lstAssets.SetItemChecked(nCounter - 1, true);

                    }
                }
                else if (pTankDict.ContainsKey(sID))
                {
                    var pAsset = pTankDict[sID];
                    if (pAsset != null)
                    {
                        if (!pAsset.Active)
                        {
                            continue;
                        }

                        if (!ModelService.GetInstance().ReadSurgeOutputTSData(sOutputFile, (int)AssetIDType.TANK,
                                pAsset.AssetId,
                                0, pAsset.Elevation, ref result, ref sErrMessage, ref rStepTime, ref rStartTime,
                                m_nFlowUnit, m_nPressureUnit, pRegInfo.FlowPrecision, pRegInfo.OutputPrecision,
                                pRegInfo.WaterUnitInfos))
                        {
                            ServiceModule.ShowMsg(sID + ": " + sErrMessage, MessageCategory.Warning);
                            continue;
                        }

                        nCounter++;
                        var pProfile = new SurgeProfileData();
                        pProfile.AssetID = sID;
                        pProfile.AssetType = (int)AssetIDType.TANK;
                        pProfile.X = pAsset.X;
                        pProfile.Y = pAsset.Y;
                        pProfile.Elevation = pAsset.Elevation;
                        pProfile.MaxHead = pAsset.SMaxHead;
                        pProfile.MinHead = pAsset.SMinHead;
                        pProfile.AvgHead = pAsset.SAvgHead;
                        pProfile.MaxPressure = pAsset.GetPressure(pAsset.SMaxHead);
                        pProfile.MinPressure = pAsset.GetPressure(pAsset.SMinHead);
                        pProfile.AvgPressure = pAsset.GetPressure(pAsset.SAvgHead);

                        pProfile.OutputPoints = result;
                        m_pOutputs.Add(pProfile);
                        lstAssets.Items.Add(sID);
                        lstAssets.SetItemChecked(nCounter - 1, true);

                    }
                }
                else if (pResDict.ContainsKey(sID))
                {
                    var pAsset = pResDict[sID];
                    if (pAsset != null)
                    {
                        if (!pAsset.Active)
                        {
                            continue;
                        }

                        if (!ModelService.GetInstance().ReadSurgeOutputTSData(sOutputFile, (int)AssetIDType.RESERVOIRS,
                                pAsset.AssetId,
                                0, pAsset.Elevation, ref result, ref sErrMessage, ref rStepTime, ref rStartTime,
                                m_nFlowUnit, m_nPressureUnit, pRegInfo.FlowPrecision, pRegInfo.OutputPrecision,
                                pRegInfo.WaterUnitInfos))
                        {
                            ServiceModule.ShowMsg(sID + ": " + sErrMessage, MessageCategory.Warning);
                            continue;
                        }

                        nCounter++;
                        var pProfile = new SurgeProfileData();
                        pProfile.AssetID = sID;
                        pProfile.AssetType = (int)AssetIDType.RESERVOIRS;
                        pProfile.X = pAsset.X;
                        pProfile.Y = pAsset.Y;
                        pProfile.Elevation = pAsset.Elevation;
                        pProfile.MaxHead = pAsset.SMaxHead;
                        pProfile.MinHead = pAsset.SMinHead;
                        pProfile.AvgHead = pAsset.SAvgHead;
                        pProfile.MaxPressure = pAsset.GetPressure(pAsset.SMaxHead);
                        pProfile.MinPressure = pAsset.GetPressure(pAsset.SMinHead);
                        pProfile.AvgPressure = pAsset.GetPressure(pAsset.SAvgHead);

                        pProfile.OutputPoints = result;
                        m_pOutputs.Add(pProfile);
                        lstAssets.Items.Add(sID);
                        lstAssets.SetItemChecked(nCounter - 1, true);
                    }

                }
            }

            // The parameter names come from the first node's first time row. Status and Intrusion
            // are left out, and Flow is listed as Demand.
            cmbParameter.Items.Clear();
            if (m_pOutputs.Count > 0)
            {
                foreach (var item in m_pOutputs[0].OutputPoints[0])
                {
                    if (item.Key == "Status")
                    {
                        continue;
                    }

                    if (item.Key == "Intrusion")
                    {
                        continue;
                    }

                    // btnReport maps Demand back to Flow for tanks and reservoirs when reading
                    // values.
                    if (item.Key == "Flow")
                        cmbParameter.Items.Add("Demand");
                    else
                        cmbParameter.Items.Add(item.Key);
                }
            }

            // Selecting the first parameter raises cmbParameter_SelectedIndexChanged, which clears
            // the fixed range and redraws.
            if (cmbParameter.Items.Count > 0) cmbParameter.SelectedIndex = 0;
        }

        private void cmbAssetType_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// ItemCheck fires before the check state changes. The redraw is therefore posted with
        /// BeginInvoke so that CalculateDistance sees the new state.
        /// </summary>
        private void lstAssets_ItemCheck(object? sender, ItemCheckEventArgs e)
        {
            if (m_bInit) return;
            BeginInvoke((MethodInvoker)(() => RefreshChart()));
        }

        /// <summary>
        /// Flashes the clicked node on the map. The map call runs inside QueuedTask.Run, the ArcGIS
        /// Pro worker that map operations require.
        /// </summary>
        private async void lstAssets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;
            string sID = lstAssets.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sID)) return;

            SurgeProfileData pItem = m_pOutputs.FirstOrDefault(p => p.AssetID == sID);
            if (pItem == null) return;

            Feature pFeature = await AssetModule.SelectAssetByID(pItem.AssetType, sID, false);
            if (pFeature == null) return;
            FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(pItem.AssetType);
            if (pFeatureLayer == null) return;

            await QueuedTask.Run(() => { MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID()); });
        }

        /// <summary>
        /// Builds a time-series table with one row per time label and one column for each checked
        /// node, up to 20. Values come from each node's output row at that index, or from the
        /// static elevation for Elevation. Any exception, such as a missing key, is shown as a
        /// warning.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            string sParameter = cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter)) return;

            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return;

            try
            {
                var pDataList = new List<TSDataInfo>();
                var nReportTimeStep = pModelInfo.OptionTime.GetReportTimeStep();
                var nTotalDuration = pModelInfo.OptionTime.GetTotalDuration();
                var nReportStartTime = pModelInfo.OptionTime.GetReportStartTime();

                int nTimeSeriesIndex = 0;
                for (int i = 0; i < cmbTime.Items.Count; i++)
                {
                    nTimeSeriesIndex = i;
                    TSDataInfo pData = new TSDataInfo();
                    pData.ID = cmbTime.Items[i].ToString();

                    int nFields = 0;
                    for (int j = 0; j < lstAssets.Items.Count; j++)
                    {
                        if (lstAssets.GetItemCheckState(j) != CheckState.Checked) continue;

                        string sID = lstAssets.Items[j].ToString();
                        if (string.IsNullOrEmpty(sID)) continue;

                        SurgeProfileData pItem = m_pOutputs.FirstOrDefault(p => p.AssetID == sID);
                        if (pItem == null) continue;

                        List<Dictionary<string, float>> pTSList = pItem.OutputPoints;
                        if (pTSList == null) continue;

                        string sField = sParameter;
                        // Tanks and reservoirs read the Flow key when Demand is chosen, matching
                        // the rename done in PopulateList.
                        if (sField == "Demand" && (pItem.AssetType == (int)AssetIDType.TANK ||
                                                   pItem.AssetType == (int)AssetIDType.RESERVOIRS))
                        {
                            sField = "Flow";
                        }

                        nFields++;
                        float fValue = 0;
                        if (sField == "Elevation") fValue = pItem.Elevation;
                        else fValue = pTSList[nTimeSeriesIndex][sField];

                        // Columns are filled in check order. From the 21st checked node on, values
                        // are read but not stored.
                        if (nFields == 1) pData.Field1 = fValue;
                        else if (nFields == 2) pData.Field2 = fValue;
                        else if (nFields == 3) pData.Field3 = fValue;
                        else if (nFields == 4) pData.Field4 = fValue;
                        else if (nFields == 5) pData.Field5 = fValue;
                        else if (nFields == 6) pData.Field6 = fValue;
                        else if (nFields == 7) pData.Field7 = fValue;
                        else if (nFields == 8) pData.Field8 = fValue;
                        else if (nFields == 9) pData.Field9 = fValue;
                        else if (nFields == 10) pData.Field10 = fValue;
                        else if (nFields == 11) pData.Field11 = fValue;
                        else if (nFields == 12) pData.Field12 = fValue;
                        else if (nFields == 13) pData.Field13 = fValue;
                        else if (nFields == 14) pData.Field14 = fValue;
                        else if (nFields == 15) pData.Field15 = fValue;
                        else if (nFields == 16) pData.Field16 = fValue;
                        else if (nFields == 17) pData.Field17 = fValue;
                        else if (nFields == 18) pData.Field18 = fValue;
                        else if (nFields == 19) pData.Field19 = fValue;
                        else if (nFields == 20) pData.Field20 = fValue;
                    }

                    pDataList.Add(pData);
                }

                // Unit
                string unit = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, cmbParameter.Text);

                int nCounter = 0;
                // Slot 0 is the time column and slots 1–20 the node columns. All start hidden, and
                // only used slots are shown.
                FieldDisplayInfo[] pInfoList = new FieldDisplayInfo[21];
                for (int i = 0; i < 21; i++)
                {
                    pInfoList[i] = new FieldDisplayInfo();
                    pInfoList[i].Visible = false;
                }

                pInfoList[0].Visible = true;
                pInfoList[0].Caption = "Time (seconds)";

                for (int i = 0; i < lstAssets.Items.Count; i++)
                {
                    if (lstAssets.GetItemCheckState(i) != CheckState.Checked) continue;

                    string sID = lstAssets.Items[i].ToString();
                    if (string.IsNullOrEmpty(sID)) continue;

                    SurgeProfileData pItem = m_pOutputs[i];
                    if (pItem == null) continue;

                    // Stops at 20 captions to match the 20 value columns above.
                    if (nCounter >= 20) break;
                    nCounter++;
                    pInfoList[nCounter].Visible = true;
                    pInfoList[nCounter].Caption = sID + (string.IsNullOrEmpty(unit) ? "" : " (" + unit + ")");
                    pInfoList[nCounter].DecimalPlaces = 2;
                }

                frmGraphDataReport pForm = new frmGraphDataReport();
                if (!pForm.Init("Report - Time Series - " + cmbParameter.Text, pDataList, pInfoList)) return;
                pForm.ShowDialog();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
        }

        /// <summary>
        /// Ignored during init and when there are fewer than two times. Otherwise it records the
        /// step, redraws with any valid fixed range, and updates the caption, which includes the
        /// time text.
        /// </summary>
        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            if (cmbTime.Items.Count < 2) return;
            if (cmbTime.SelectedIndex < 0) return;

            m_nTimeStep = cmbTime.SelectedIndex;

            bool bSetRange = m_bSetRange && m_rRangeMax > m_rRangeMin;
            RefreshChart(bSetRange, m_rRangeMax, m_rRangeMin);
            NotifyWorkspacePresentationChanged();
        }

        /// <summary>
        /// Steps back one index at a time. Each change raises the time handler and redraws.
        /// DoEvents lets the chart repaint and a Stop click be handled between steps. Exceptions
        /// end the loop silently.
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

                    cmbTime.SelectedIndex--;
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves back one step unless already at the first; the combo handler redraws.
        /// </summary>
        private void btnBackward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex <= 0) return;
            cmbTime.SelectedIndex--;
        }

        /// <summary>
        /// Moves forward one step unless already at the last; the combo handler redraws.
        /// </summary>
        private void btnForward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex >= cmbTime.Items.Count - 1) return;
            cmbTime.SelectedIndex++;
        }

        /// <summary>
        /// Forward version of the auto loop, with the same DoEvents pacing, Stop polling and silent
        /// exit on exceptions.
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

                    cmbTime.SelectedIndex++;
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only sets the flag; a running auto loop sees it on its next iteration.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            m_bStop = true;
        }

        /// <summary>
        /// Called back after a map pick. A node already in the list, compared case-sensitively, is
        /// rejected with a warning; otherwise it is appended and the chart redrawn.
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
                        ServiceModule.ShowMsg("Node " + sID + " has been selected.", MessageCategory.Warning);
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
        /// Reads one node's surge output and either appends it or, with bInsert, puts it first,
        /// keeping m_pOutputs and lstAssets aligned. The node is found in the model lists by ID and
        /// must be active. A read failure warns and returns false.
        /// </summary>
        private bool AddOutput(int nAssetType, string sID, bool bInsert = false)
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return false;

            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(m_sScenario);
            sOutputFile = sOutputFile.Replace(".out", ".surgeout");
            if (!File.Exists(sOutputFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return false;
            }

            string sErrMessage = "";
            var result = new List<Dictionary<string, float>>();
            double rStartTime = 0;
            double rStepTime = 0;

            if (nAssetType == (int)AssetIDType.JUNCTION)
            {
                Junction pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID && p.Active);
                if (pJunction != null)
                {
                    if (!ModelService.GetInstance().ReadSurgeOutputTSData(sOutputFile, nAssetType, pJunction.AssetId, 0, pJunction.Elevation,
                            ref result, ref sErrMessage, ref rStepTime, ref rStartTime, m_nFlowUnit, m_nPressureUnit,
                            2, 2, null))
                    {
                        ServiceModule.ShowMsg(sID + ": " + sErrMessage, MessageCategory.Warning);
                        return false;
                    }

                    var pProfile = new SurgeProfileData();
                    pProfile.AssetID = sID;
                    pProfile.AssetType = nAssetType;
                    pProfile.X = pJunction.X;
                    pProfile.Y = pJunction.Y;
                    pProfile.Elevation = pJunction.Elevation;
                    pProfile.MaxHead = pJunction.SMaxHead;
                    pProfile.MinHead = pJunction.SMinHead;
                    pProfile.AvgHead = pJunction.SAvgHead;
                    pProfile.MaxPressure = pJunction.GetPressure(pJunction.SMaxHead);
                    pProfile.MinPressure = pJunction.GetPressure(pJunction.SMinHead);
                    pProfile.AvgPressure = pJunction.GetPressure(pJunction.SAvgHead);
                    pProfile.OutputPoints = result;
                    // The upstream button uses insertion at index 0, so the new node becomes the
                    // start of the profile.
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
            else if (nAssetType == (int)AssetIDType.TANK)
            {
                Tank pTank = pModelInfo.Tanks.FirstOrDefault(p => p.AssetId == sID && p.Active);
                if (pTank != null)
                {
                    if (!ModelService.GetInstance().ReadSurgeOutputTSData(sOutputFile, nAssetType, pTank.AssetId, 0, pTank.Elevation,
                            ref result, ref sErrMessage, ref rStepTime, ref rStartTime, m_nFlowUnit, m_nPressureUnit,
                            2, 2, null))
                    {
                        ServiceModule.ShowMsg(sID + ": " + sErrMessage, MessageCategory.Warning);
                        return false;
                    }

                    var pProfile = new SurgeProfileData();
                    pProfile.AssetID = sID;
                    pProfile.AssetType = nAssetType;
                    pProfile.X = pTank.X;
                    pProfile.Y = pTank.Y;
                    pProfile.Elevation = pTank.Elevation;
                    pProfile.MaxHead = pTank.SMaxHead;
                    pProfile.MinHead = pTank.SMinHead;
                    pProfile.AvgHead = pTank.SAvgHead;
                    pProfile.MaxPressure = pTank.GetPressure(pTank.SMaxHead);
                    pProfile.MinPressure = pTank.GetPressure(pTank.SMinHead);
                    pProfile.AvgPressure = pTank.GetPressure(pTank.SAvgHead);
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
            else if (nAssetType == (int)AssetIDType.RESERVOIRS)
            {
                Reservoir pRes = pModelInfo.Reservoirs.FirstOrDefault(p => p.AssetId == sID && p.Active);
                if (pRes != null)
                {
                    if (!ModelService.GetInstance().ReadSurgeOutputTSData(sOutputFile, nAssetType, pRes.AssetId, 0, pRes.Elevation,
                            ref result, ref sErrMessage, ref rStepTime, ref rStartTime, m_nFlowUnit, m_nPressureUnit,
                            2, 2, null))
                    {
                        ServiceModule.ShowMsg(sID + ": " + sErrMessage, MessageCategory.Warning);
                        return false;
                    }

                    var pProfile = new SurgeProfileData();
                    pProfile.AssetID = sID;
                    pProfile.AssetType = nAssetType;
                    pProfile.X = pRes.X;
                    pProfile.Y = pRes.Y;
                    pProfile.Elevation = pRes.Elevation;
                    pProfile.MaxHead = pRes.SMaxHead;
                    pProfile.MinHead = pRes.SMinHead;
                    pProfile.AvgHead = pRes.SAvgHead;
                    pProfile.MaxPressure = pRes.GetPressure(pRes.SMaxHead);
                    pProfile.MinPressure = pRes.GetPressure(pRes.SMinHead);
                    pProfile.AvgPressure = pRes.GetPressure(pRes.SAvgHead);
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
        /// Takes the shared selection lock, hides the workspace while the user picks one asset, and
        /// passes it to AfterAssetSelected. The finally clause releases the lock even if the pick
        /// throws.
        /// </summary>
        private async void btnSelect_Click(object sender, EventArgs e)
        {
            if (!TryAcquireSelection()) return;
            ServiceModule.ShowMsg("Please select an asset on the map. Press Esc to cancel.",
                MessageCategory.Warning);
            try
            {
                await GraphWorkspaceService.SelectOneAssetWithWorkspaceHiddenAsync(
                    this, AssetIDType.ALL, AfterAssetSelected);
            }
            finally
            {
                GraphWorkspaceService.SelectionCoordinator.Release(this);
            }
        }

        private void frmAssetGraphProfile_FormClosing(object sender, FormClosingEventArgs e)
        {
            ApplyCloseState();
        }

        /// <summary>
        /// Cancels a map selection still owned by this form, once. Both close paths call this.
        /// </summary>
        private void ApplyCloseState()
        {
            if (m_bCloseStateApplied) return;
            m_bCloseStateApplied = true;
            GraphWorkspaceService.SelectionCoordinator.CancelIfOwner(this);
        }

        /// <summary>
        /// Picks a start node on the map under the shared lock. A cancelled pick returns an empty
        /// ID and leaves the box unchanged.
        /// </summary>
        private async void btnStartNode_Click(object sender, EventArgs e)
        {
            if (!TryAcquireSelection()) return;
            ServiceModule.ShowMsg("Please select a start node.", MessageCategory.Warning);
            string sID;
            try
            {
                sID = await GraphWorkspaceService.SelectAssetWithWorkspaceHiddenAsync(this,
                    AssetIDType.ALL);
            }
            finally
            {
                GraphWorkspaceService.SelectionCoordinator.Release(this);
            }

            if (string.IsNullOrEmpty(sID)) return;
            txtStartNode.Text = sID;
        }

        /// <summary>
        /// Same flow as the start node, filling the end box.
        /// </summary>
        private async void btnEndNode_Click(object sender, EventArgs e)
        {
            if (!TryAcquireSelection()) return;
            ServiceModule.ShowMsg("Please select an end node.", MessageCategory.Warning);
            string sID;
            try
            {
                sID = await GraphWorkspaceService.SelectAssetWithWorkspaceHiddenAsync(this,
                    AssetIDType.ALL);
            }
            finally
            {
                GraphWorkspaceService.SelectionCoordinator.Release(this);
            }

            if (string.IsNullOrEmpty(sID)) return;
            txtEndNode.Text = sID;
        }

        /// <summary>
        /// Only one graph may select on the map at a time. If another graph holds the lock, that
        /// graph is activated so the user can see it, and this request is refused with a warning.
        /// </summary>
        private bool TryAcquireSelection()
        {
            var coordinator = GraphWorkspaceService.SelectionCoordinator;
            if (coordinator.TryAcquire(this)) return true;
            var owner = coordinator.Owner;
            if (owner != null) GraphWorkspaceService.ActivateGraph(owner);
            ServiceModule.ShowMsg(
                "Another graph is currently selecting assets. Finish or cancel that selection first.",
                MessageCategory.Warning);
            return false;
        }

        /// <summary>
        /// Finds the shortest path between the two typed nodes. It rebuilds the list in path order,
        /// stores the path links, loads their label values and redraws. Unknown nodes or an empty
        /// path produce a warning.
        /// </summary>
        private async void btnFindPath_Click(object sender, EventArgs e)
        {
            string sStartNode = txtStartNode.Text;
            string sEndNode = txtEndNode.Text;
            if (string.IsNullOrEmpty(sStartNode) || string.IsNullOrEmpty(sEndNode)) return;

            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return;

            Cursor.Current = Cursors.WaitCursor;

            // The map is built once and reused; later searches only reset the visited state left
            // by the previous run.
            if (m_pGraphMap == null)
                m_pGraphMap = Map.BuildModelMap(pModelInfo);
            else
                m_pGraphMap.ResetVisisted();

            if (m_pGraphMap == null) return;
            if (!m_pGraphMap.SetStartNode(sStartNode))
            {
                ServiceModule.ShowMsg("The start node could not be found in the digital twin.",
                    MessageCategory.Warning);
                return;
            }

            if (!m_pGraphMap.SetEndNode(sEndNode))
            {
                ServiceModule.ShowMsg("The end node could not be found in the digital twin.",
                    MessageCategory.Warning);
                return;
            }

            var search = new SearchEngine(m_pGraphMap);
            List<Node> pNodeList = search.GetShortestPathAstart();
            if (pNodeList == null || pNodeList.Count < 1)
            {
                ServiceModule.ShowMsg(
                    "Could not find the path.  The network may not be connected properly.",
                    MessageCategory.Warning);
                return;
            }

            var paths = pNodeList.Select(p => p.Name).ToList();
            if (paths == null || paths.Count < 1)
            {
                ServiceModule.ShowMsg(
                    "Could not find the path.  The network may not be connected properly.",
                    MessageCategory.Warning);
                return;
            }

            // PopulateList runs to completion here because it contains no await, so the list is
            // ready before links and labels are set.
            PopulateList(paths);
            m_pSurgeLinks = Map.GetPathLinkDataList(pModelInfo, pNodeList);
            // Link descriptions must be loaded before RefreshChart so the pipe labels include
            // them.
            await PopulatePipeClassValues();
            CheckLinkLabelStatus();
            RefreshChart(); // Recalculate distance for each node

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Clears every link description first, so a blank or unknown field leaves no stale labels.
        /// It then maps pipe ID to field value from the pipe layer and copies values onto links by
        /// AssetId. Returns false if any step is missing.
        /// </summary>
        private async Task<bool> PopulatePipeClassValues()
        {
            if (m_pSurgeLinks == null || m_pSurgeLinks.Count < 1) return false;
            foreach (var pLink in m_pSurgeLinks)
            {
                pLink.Description = "";
            }

            string sField = cmbPipeClassField.Text;
            if (string.IsNullOrEmpty(sField)) return false;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            string sIDFld = pRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sIDFld)) return false;
            FeatureLayer pLayer = AssetModule.GetPipeLayer();
            if (pLayer == null) return false;

            int nFldIndex = await LayerWrapper.FindFieldAsync(pLayer, sField);
            if (nFldIndex < 0)
                return false;

            Dictionary<string, object> pValueDict = await LayerWrapper.GetFieldValuePairs(pLayer, sIDFld, sField);
            if (pValueDict == null || pValueDict.Count < 1) return false;

            foreach (var pLink in m_pSurgeLinks)
            {
                if (string.IsNullOrEmpty(pLink.AssetId) || !pValueDict.ContainsKey(pLink.AssetId)) continue;
                pLink.Description = StringHandling.DBObj2Str(pValueDict[pLink.AssetId]);
            }

            return true;
        }

        /// <summary>
        /// The link label controls are usable only while path links exist, since labels are placed
        /// between linked nodes.
        /// </summary>
        private void CheckLinkLabelStatus()
        {
            var bFound = m_pSurgeLinks != null && m_pSurgeLinks.Count > 0;
            chkLinkIDLabel.Enabled = bFound;
            lblPipeClassLabel.Enabled = bFound;
            cmbPipeClassField.Enabled = bFound;
        }

        /// <summary>
        /// Searches pipes, then pumps, then valves for the first link touching sNode whose other
        /// end is not sExceptNode. Returns "" when none is found or there is no model.
        /// </summary>
        private string GetOtherNode(WaterModelInfo pModelInfo, string sNode, string sExceptNode)
        {
            if (pModelInfo == null)
                return "";
            if (pModelInfo.Pipes != null)
            {
                var pPipe = pModelInfo.Pipes.FirstOrDefault(p =>
                    (p.ToNodeId == sNode && p.FromNodeId != sExceptNode) || (p.FromNodeId == sNode && p.ToNodeId != sExceptNode));
                if (pPipe != null)
                {
                    if (pPipe.FromNodeId == sNode)
                        return pPipe.ToNodeId;
                    else
                        return pPipe.ToNodeId;
                }
            }

            if (pModelInfo.Pumps != null)
            {
                var pPump = pModelInfo.Pumps.FirstOrDefault(p =>
                    (p.ToNodeId == sNode && p.FromNodeId != sExceptNode) || (p.FromNodeId == sNode && p.ToNodeId != sExceptNode));
                if (pPump != null)
                {
                    if (pPump.FromNodeId == sNode)
                        return pPump.ToNodeId;
                    else
                        return pPump.ToNodeId;
                }
            }

            if (pModelInfo.Valves != null)
            {
                var pValve = pModelInfo.Valves.FirstOrDefault(p =>
                    (p.ToNodeId == sNode && p.FromNodeId != sExceptNode) || (p.FromNodeId == sNode && p.ToNodeId != sExceptNode));
                if (pValve != null)
                {
                    if (pValve.FromNodeId == sNode)
                        return pValve.ToNodeId;
                    else
                        return pValve.ToNodeId;
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the FromNodeId of the first pipe, pump or valve, checked in that order, that
        /// ends at sNode, or "" if there is none.
        /// </summary>
        private string GetUpstreamNode(WaterModelInfo pModelInfo, string sNode)
        {
            if (pModelInfo == null)
                return "";
            if (pModelInfo.Pipes != null)
            {
                var pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.ToNodeId == sNode);
                if (pPipe != null)
                {
                    return pPipe.FromNodeId;
                }
            }

            if (pModelInfo.Pumps != null)
            {
                var pPump = pModelInfo.Pumps.FirstOrDefault(p => p.ToNodeId == sNode);
                if (pPump != null)
                {
                    return pPump.FromNodeId;
                }
            }

            if (pModelInfo.Valves != null)
            {
                var pValve = pModelInfo.Valves.FirstOrDefault(p => p.ToNodeId == sNode);
                if (pValve != null)
                {
                    return pValve.FromNodeId;
                }
            }

            return "";
        }

        /// <summary>
        /// With only one node, it falls back to link direction. With two, it finds the link joining
        /// them in either direction and looks for a further link from whichever node is that link's
        /// FromNodeId, away from the other node. Pipes, pumps and valves are tried in turn until
        /// one yields a node.
        /// </summary>
        private string GetUpstreamNode(string sNode1, string sNode2)
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return "";
            if (string.IsNullOrEmpty(sNode2))
            {
                return GetUpstreamNode(pModelInfo, sNode1);
            }

            if (pModelInfo.Pipes != null)
            {
                var pPipe = pModelInfo.Pipes.FirstOrDefault(p =>
                    (p.FromNodeId == sNode1 && p.ToNodeId == sNode2) || (p.FromNodeId == sNode2 && p.ToNodeId == sNode1));
                if (pPipe != null)
                {
                    string sNode = "";
                    if (pPipe.FromNodeId == sNode1)
                    {
                        sNode = GetOtherNode(pModelInfo, sNode1, sNode2);
                    }
                    else
                    {
                        sNode = GetOtherNode(pModelInfo, sNode2, sNode1);
                    }

                    if (!string.IsNullOrEmpty(sNode)) return sNode;
                }
            }

            if (pModelInfo.Pumps != null)
            {
                var pPump = pModelInfo.Pumps.FirstOrDefault(p =>
                    (p.FromNodeId == sNode1 && p.ToNodeId == sNode2) || (p.FromNodeId == sNode2 && p.ToNodeId == sNode1));
                if (pPump != null)
                {
                    string sNode = "";
                    if (pPump.FromNodeId == sNode1)
                    {
                        sNode = GetOtherNode(pModelInfo, sNode1, sNode2);
                    }
                    else
                    {
                        sNode = GetOtherNode(pModelInfo, sNode2, sNode1);
                    }

                    if (!string.IsNullOrEmpty(sNode)) return sNode;
                }
            }

            if (pModelInfo.Valves != null)
            {
                var pValve = pModelInfo.Valves.FirstOrDefault(p =>
                    (p.FromNodeId == sNode1 && p.ToNodeId == sNode2) || (p.FromNodeId == sNode2 && p.ToNodeId == sNode1));
                if (pValve != null)
                {
                    string sNode = "";
                    if (pValve.FromNodeId == sNode1)
                    {
                        sNode = GetOtherNode(pModelInfo, sNode1, sNode2);
                    }
                    else
                    {
                        sNode = GetOtherNode(pModelInfo, sNode2, sNode1);
                    }

                    if (!string.IsNullOrEmpty(sNode)) return sNode;
                }
            }

            return "";
        }
        /// <summary>
        /// Extends the profile at its start. The first two list items give the direction, FindNode
        /// sets the found node's type, and AddOutput inserts it at the front. This button is hidden
        /// in the designer.
        /// </summary>
        private void btnAddUpstream_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;

            var sNode1 = lstAssets.Items[0].ToString();

            var sNode2 = "";
            if (lstAssets.Items.Count > 1)
                sNode2 = lstAssets.Items[1].ToString();

            var sNode = GetUpstreamNode(sNode1, sNode2);
            if (string.IsNullOrEmpty(sNode)) return;

            WaterModelInfo pInfo = ModelService.GetInstance().ModelInfo;

            int nAssetType = (int)AssetIDType.JUNCTION;
            var sErrMessage = "";
            // FindNode overwrites nAssetType with the type found for the node. On failure nothing
            // is added.
            if (!pInfo.FindNode(sNode, ref nAssetType, ref sErrMessage))
            {
                return;
            }

            if (AddOutput(nAssetType, sNode, true))
            {
                RefreshChart();
            }
        }

        private void btnDownstream_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Saves the current graph, including the chart layout, under a name entered in
        /// frmCreateSavedGraph. An entry with the same name, compared case-insensitively, is
        /// replaced; otherwise a new one is added. The document window is updated to match.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items == null || lstAssets.Items.Count < 1) return;
            var pAssetList = new List<string>();
            foreach (var item in lstAssets.Items)
            {
                if (item == null) continue;
                pAssetList.Add((string)item);
            }

            if (pAssetList.Count < 1) return;

            var pGraphInfo = new GraphInfo();
            pGraphInfo.GraphType = GraphType.SURGE_PROFILE;
            pGraphInfo.AssetType = (int)AssetIDType.JUNCTION;
            pGraphInfo.AssetId = "";
            pGraphInfo.AssetList = pAssetList;
            pGraphInfo.Parameter = cmbParameter.Text; // store text instead of value
            pGraphInfo.StartNode = txtStartNode.Text;
            pGraphInfo.EndNode = txtEndNode.Text;
            pGraphInfo.NodeLabelFld = chkNodeLabel.Checked ? "ID" : "";
            pGraphInfo.LinkIDLabel = chkLinkIDLabel.Enabled && chkLinkIDLabel.Checked;
            pGraphInfo.LinkLabelFld = "";
            if (cmbPipeClassField.Enabled) pGraphInfo.LinkLabelFld = cmbPipeClassField.Text;
            pGraphInfo.SurgeRange = chkRange.Checked;
            pGraphInfo.ReferenceLinks = m_pSurgeLinks;
            pGraphInfo.Options = GraphOptionPersistence.Capture(
                chart, m_bAbsoluteValue, m_pGraphOptions, includeTitles: false);
            pGraphInfo.ChartLayout = ChartDesignerLayoutManager.CaptureLayout(chart);

            var pForm = new frmCreateSavedGraph();
            if (pForm.Init(pGraphInfo))
            {
                pForm.ShowDialog();
                if (!pForm.m_bOK) return;
                if (string.IsNullOrEmpty(pGraphInfo.Name)) return;

                var pInfos = AssetService.GetInstance().GetGraphInfos();
                if (pInfos == null)
                    pInfos = new List<GraphInfo>();
                var nIndex = pInfos.FindIndex(item => item.Name.ToUpper() == pGraphInfo.Name.ToUpper());
                var bNewCreation = true;
                if (nIndex >= 0)
                {
                    pInfos[nIndex] = pGraphInfo;
                    bNewCreation = false;
                }
                else
                    pInfos.Add(pGraphInfo);

                // Scenarios are added after pGraphInfo is placed in pInfos. The list holds the
                // same object, so they are still saved.
                if (treeScenario.Nodes.Count > 0)
                {
                    var pNodeList = GetAllNodes(treeScenario.Nodes[0]);
                    foreach (var item in pNodeList)
                    {
                        if (item.ForeColor == SystemColors.GrayText)
                        {
                            continue;
                        }

                        if (!item.Checked)
                        {
                            continue;
                        }

                        var sItem = item.Name;
                        if (string.IsNullOrEmpty(sItem))
                        {
                            continue;
                        }

                        if (pGraphInfo.Scenarios == null) pGraphInfo.Scenarios = new List<string>();
                        pGraphInfo.Scenarios.Add(sItem);
                    }
                }

                // The document window is updated only after a successful save: a new item is
                // added, or the existing items are refreshed for a replacement.
                var bOk = AssetService.GetInstance().SaveGraphInfoToDB(pInfos);
                if (bOk && DocWinData.Instance != null)
                {
                    if (bNewCreation)
                        DocWinData.Instance.AddGraphItem(pGraphInfo);
                    else
                        DocWinData.Instance.UpdateGraphItems();
                }
            }
        }

        /// <summary>
        /// Adds every listed node to the map selection, whether or not it is checked.
        /// </summary>
        private async void btnMapSelection_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items == null || lstAssets.Items.Count < 1) return;
            var pAssetList = new List<string>();
            foreach (var item in lstAssets.Items)
            {
                if (item == null) continue;
                pAssetList.Add((string)item);
            }

            if (pAssetList.Count < 1) return;

            await AssetModule.AddAssetListSelection(true, pAssetList);
        }

        /// <summary>
        /// Opens the chart designer; btnSave captures its layout with ChartDesignerLayoutManager.
        /// </summary>
        private void btnDesigner_Click(object sender, EventArgs e)
        {
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        private void chkNodeLabel_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        private void chkLinkIDLabel_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        /// <summary>
        /// Labels depend on the selected field, so the descriptions are reloaded and awaited before
        /// the redraw.
        /// </summary>
        private async void cmbPipeClassField_SelectedIndexChanged(object sender, EventArgs e)
        {
            await PopulatePipeClassValues();
            RefreshChart();
        }

        /// <summary>
        /// Toggles the max/min envelope, which RefreshChart draws only when no comparison scenario
        /// line exists.
        /// </summary>
        private void chkRange_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds designer-created components. The controls themselves are disposed
            // by base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSurgeGraphProfile));
            this.toolStrip1 = new CyneTra.AssetModule.ClickThroughToolStrip();
            this.cmbAssetType = new System.Windows.Forms.ToolStripComboBox();
            this.btnSelect = new System.Windows.Forms.ToolStripButton();
            this.btnAddUpstream = new System.Windows.Forms.ToolStripButton();
            this.btnDownstream = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnReport = new System.Windows.Forms.ToolStripButton();
            this.btnMapSelection = new System.Windows.Forms.ToolStripButton();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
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
            this.panel4 = new System.Windows.Forms.Panel();
            this.treeScenario = new System.Windows.Forms.TreeView();
            this.label5 = new System.Windows.Forms.Label();
            this.lstAssets = new System.Windows.Forms.CheckedListBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.chkRange = new System.Windows.Forms.CheckBox();
            this.cmbPipeClassField = new System.Windows.Forms.ComboBox();
            this.chkLinkIDLabel = new System.Windows.Forms.CheckBox();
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
            this.lblPipeClassLabel = new System.Windows.Forms.Label();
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
            this.btnReport,
            this.btnMapSelection,
            this.btnSave,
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
            this.toolStrip1.Size = new System.Drawing.Size(1059, 28);
            this.toolStrip1.TabIndex = 20;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // cmbAssetType
            // 
            this.cmbAssetType.Name = "cmbAssetType";
            this.cmbAssetType.Size = new System.Drawing.Size(121, 28);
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
            this.btnAddUpstream.Size = new System.Drawing.Size(97, 25);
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
            this.lblTime.Size = new System.Drawing.Size(112, 25);
            this.lblTime.Text = "Time (seconds):";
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
            this.panel1.Size = new System.Drawing.Size(254, 528);
            this.panel1.TabIndex = 21;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.panel4);
            this.panel2.Controls.Add(this.lstAssets);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 284);
            this.panel2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(10, 6, 10, 0);
            this.panel2.Size = new System.Drawing.Size(254, 244);
            this.panel2.TabIndex = 5;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.treeScenario);
            this.panel4.Controls.Add(this.label5);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(10, 120);
            this.panel4.Name = "panel4";
            this.panel4.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.panel4.Size = new System.Drawing.Size(234, 124);
            this.panel4.TabIndex = 4;
            // 
            // treeScenario
            // 
            this.treeScenario.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeScenario.Location = new System.Drawing.Point(0, 23);
            this.treeScenario.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.treeScenario.Name = "treeScenario";
            this.treeScenario.Size = new System.Drawing.Size(234, 101);
            this.treeScenario.TabIndex = 2;
            this.treeScenario.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeCheck);
            this.treeScenario.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeScenario_AfterCheck);
            this.treeScenario.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeSelect);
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
            // lstAssets
            // 
            this.lstAssets.Dock = System.Windows.Forms.DockStyle.Top;
            this.lstAssets.FormattingEnabled = true;
            this.lstAssets.Location = new System.Drawing.Point(10, 6);
            this.lstAssets.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssets.Name = "lstAssets";
            this.lstAssets.Size = new System.Drawing.Size(234, 114);
            this.lstAssets.TabIndex = 2;
            this.lstAssets.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstAssets_ItemCheck);
            this.lstAssets.SelectedIndexChanged += new System.EventHandler(this.lstAssets_SelectedIndexChanged);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.chkRange);
            this.panel3.Controls.Add(this.cmbPipeClassField);
            this.panel3.Controls.Add(this.chkLinkIDLabel);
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
            this.panel3.Controls.Add(this.lblPipeClassLabel);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(254, 284);
            this.panel3.TabIndex = 4;
            // 
            // chkRange
            // 
            this.chkRange.AutoSize = true;
            this.chkRange.Location = new System.Drawing.Point(10, 233);
            this.chkRange.Name = "chkRange";
            this.chkRange.Size = new System.Drawing.Size(161, 24);
            this.chkRange.TabIndex = 26;
            this.chkRange.Text = "Display value range";
            this.chkRange.UseVisualStyleBackColor = true;
            this.chkRange.CheckedChanged += new System.EventHandler(this.chkRange_CheckedChanged);
            // 
            // cmbPipeClassField
            // 
            this.cmbPipeClassField.FormattingEnabled = true;
            this.cmbPipeClassField.Location = new System.Drawing.Point(122, 198);
            this.cmbPipeClassField.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbPipeClassField.Name = "cmbPipeClassField";
            this.cmbPipeClassField.Size = new System.Drawing.Size(125, 28);
            this.cmbPipeClassField.TabIndex = 24;
            this.cmbPipeClassField.SelectedIndexChanged += new System.EventHandler(this.cmbPipeClassField_SelectedIndexChanged);
            // 
            // chkLinkIDLabel
            // 
            this.chkLinkIDLabel.AutoSize = true;
            this.chkLinkIDLabel.Location = new System.Drawing.Point(10, 174);
            this.chkLinkIDLabel.Name = "chkLinkIDLabel";
            this.chkLinkIDLabel.Size = new System.Drawing.Size(119, 24);
            this.chkLinkIDLabel.TabIndex = 22;
            this.chkLinkIDLabel.Text = "Label link IDs";
            this.chkLinkIDLabel.UseVisualStyleBackColor = true;
            this.chkLinkIDLabel.CheckedChanged += new System.EventHandler(this.chkLinkIDLabel_CheckedChanged);
            // 
            // chkNodeLabel
            // 
            this.chkNodeLabel.AutoSize = true;
            this.chkNodeLabel.Location = new System.Drawing.Point(10, 144);
            this.chkNodeLabel.Name = "chkNodeLabel";
            this.chkNodeLabel.Size = new System.Drawing.Size(130, 24);
            this.chkNodeLabel.TabIndex = 21;
            this.chkNodeLabel.Text = "Label node IDs";
            this.chkNodeLabel.UseVisualStyleBackColor = true;
            this.chkNodeLabel.CheckedChanged += new System.EventHandler(this.chkNodeLabel_CheckedChanged);
            // 
            // btnFindPath
            // 
            this.btnFindPath.Location = new System.Drawing.Point(97, 109);
            this.btnFindPath.Name = "btnFindPath";
            this.btnFindPath.Size = new System.Drawing.Size(150, 29);
            this.btnFindPath.TabIndex = 20;
            this.btnFindPath.Text = "Find Path";
            this.btnFindPath.UseVisualStyleBackColor = true;
            this.btnFindPath.Click += new System.EventHandler(this.btnFindPath_Click);
            // 
            // btnEndNode
            // 
            this.btnEndNode.Image = ((System.Drawing.Image)(resources.GetObject("btnEndNode.Image")));
            this.btnEndNode.Location = new System.Drawing.Point(213, 76);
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
            this.txtEndNode.Size = new System.Drawing.Size(110, 27);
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
            this.btnStartNode.Location = new System.Drawing.Point(210, 43);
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
            this.txtStartNode.Size = new System.Drawing.Size(110, 27);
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
            this.label2.Location = new System.Drawing.Point(10, 260);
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
            this.cmbParameter.Size = new System.Drawing.Size(146, 28);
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
            this.chkShowZero.Location = new System.Drawing.Point(11, 144);
            this.chkShowZero.Name = "chkShowZero";
            this.chkShowZero.Size = new System.Drawing.Size(197, 24);
            this.chkShowZero.TabIndex = 7;
            this.chkShowZero.Text = "Show zero level on Y axis";
            this.chkShowZero.UseVisualStyleBackColor = true;
            this.chkShowZero.Visible = false;
            this.chkShowZero.CheckedChanged += new System.EventHandler(this.chkShowZero_CheckedChanged);
            // 
            // lblPipeClassLabel
            // 
            this.lblPipeClassLabel.AutoSize = true;
            this.lblPipeClassLabel.Location = new System.Drawing.Point(10, 201);
            this.lblPipeClassLabel.Name = "lblPipeClassLabel";
            this.lblPipeClassLabel.Size = new System.Drawing.Size(112, 20);
            this.lblPipeClassLabel.TabIndex = 25;
            this.lblPipeClassLabel.Text = "Pipe label field:";
            // 
            // chart
            // 
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart.Legend.Name = "Default Legend";
            this.chart.Location = new System.Drawing.Point(264, 28);
            this.chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chart.Name = "chart";
            this.chart.Size = new System.Drawing.Size(805, 528);
            this.chart.TabIndex = 29;
            this.chart.CustomDrawSeriesPoint += new DevExpress.XtraCharts.CustomDrawSeriesPointEventHandler(this.chartResults_CustomDrawSeriesPoint);
            this.chart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.chart_MouseUp);
            // 
            // frmSurgeGraphProfile
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1079, 568);
            this.Controls.Add(this.chart);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmSurgeGraphProfile";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Surge Profile";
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

        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// The profile chart, rebuilt in full by every RefreshChart call.
        /// </summary>
        private DevExpress.XtraCharts.ChartControl chart;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Holds output keys after PopulateList, with Flow shown as Demand. The text decides which
        /// series bind to head or pressure fields.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbParameter;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Hidden in the designer; its state drives AlwaysShowZeroLevel on the Y axis.
        /// </summary>
        private System.Windows.Forms.CheckBox chkShowZero;
        /// <summary>
        /// Hidden in the designer and not read by the shown code.
        /// </summary>
        private System.Windows.Forms.ToolStripComboBox cmbAssetType;
        /// <summary>
        /// Item order is the profile order along the distance axis, and only checked items are
        /// plotted.
        /// </summary>
        private System.Windows.Forms.CheckedListBox lstAssets;
        private System.Windows.Forms.ToolStripButton btnReport;
        private System.Windows.Forms.ToolStripLabel lblTime;
        /// <summary>
        /// The item index doubles as the time-series row index. Its text is shown in the caption
        /// and report.
        /// </summary>
        private System.Windows.Forms.ToolStripComboBox cmbTime;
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
        /// <summary>
        /// Hidden in the designer; its handler prepends an upstream node.
        /// </summary>
        private System.Windows.Forms.ToolStripButton btnAddUpstream;
        /// <summary>
        /// Hidden in the designer; its handler is empty.
        /// </summary>
        private System.Windows.Forms.ToolStripButton btnDownstream;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnMapSelection;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripButton btnDesigner;
        private System.Windows.Forms.CheckBox chkNodeLabel;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Label label5;
        /// <summary>
        /// Check boxes choose the comparison scenarios; the grey node is the active scenario.
        /// </summary>
        private System.Windows.Forms.TreeView treeScenario;
        /// <summary>
        /// Its first entry is blank, meaning no pipe label. It is enabled only while path links
        /// exist.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbPipeClassField;
        private System.Windows.Forms.CheckBox chkLinkIDLabel;
        private System.Windows.Forms.Label lblPipeClassLabel;
        /// <summary>
        /// Its check state controls the max/min envelope and is saved as SurgeRange.
        /// </summary>
        private System.Windows.Forms.CheckBox chkRange;
        private CyneTra.AssetModule.ClickThroughToolStrip toolStrip1;
    }
}
