/*
 * Plots one pump's simulated operating points against its head curve, with an optional efficiency
 * curve on a second Y axis, a best efficiency point, and vertical flow lines for the allowable and
 * preferred operating ranges. Init resolves the pump, its curves and the active scenario's output
 * table into fields, and RefreshChart then rebuilds every series from those fields. The time
 * combo, the checkboxes, the scenario tree and the two range Apply buttons all end in
 * RefreshChart. m_bInit mutes the time-combo handler while Init fills the controls, and m_bStop
 * ends the auto-play loops. As a workspace document the form reports a caption, takes outside time
 * steps, captures its state as GraphInfo for saving or refreshing, and writes its checkbox states
 * back to settings when it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using CyneTra.AssetModule.Report;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.Calibration;
using CyneTra.Core.Utl;
using CyneTra.Editor;
using CyneTra.Core;
using CyneTra.Application;
using System.Drawing.Imaging;
using ArcGIS.Core.Data;
using System.Runtime.CompilerServices;
using ArcGIS.Desktop.Core;


namespace CyneTra.AssetModule
{
    public partial class frmPumpGraphEfficiency : Form, IGraphWorkspaceDocument, IGraphWorkspacePersistable, IGraphWorkspaceTimeStepAware
    {
        /// <summary>
        /// Raised whenever the caption-relevant state may have changed: after a successful Init, on
        /// every RefreshChart, and again after a time-combo change, so the workspace can re-read
        /// the tab caption and tooltip.
        /// </summary>
        public event EventHandler WorkspacePresentationChanged;

        Form IGraphWorkspaceDocument.WorkspaceForm => this;
        /// <summary>
        /// Joins only the non-blank parts with an em dash, so with ID "P1" and a time selected the
        /// tab reads "Pump Operations - P1 — " plus the combo text, and with no ID and an empty
        /// combo it is just "Pump Operations".
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabCaption =>
            string.Join(" — ", new[] { string.IsNullOrWhiteSpace(m_sID) ? "Pump Operations" : "Pump Operations - " + m_sID, cmbTime.Text }
                .Where(value => !string.IsNullOrWhiteSpace(value)));
        /// <summary>
        /// The tooltip is the caption plus the trimmed pump description when one exists, so it
        /// always starts with the same text as the tab.
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabTooltip => ((IGraphWorkspaceDocument)this).WorkspaceTabCaption + (string.IsNullOrWhiteSpace(m_sDescription) ? "" : " — " + m_sDescription);
        /// <summary>
        /// Hiding the left panel and the lower toolbar lets the docked chart take the whole client
        /// area; PerformLayout re-applies the docking right away.
        /// </summary>
        void IGraphWorkspaceDocument.SetWorkspaceControlsVisible(bool visible) { panel1.Visible = visible; toolStrip2.Visible = visible; PerformLayout(); }
        void IGraphWorkspaceDocument.OnWorkspaceActivated() => Focus();
        /// <summary>
        /// Lets the workspace drive every open graph to the same time step by index into the combo,
        /// which is the same index used into the output table.
        /// </summary>
        void IGraphWorkspaceTimeStepAware.SetWorkspaceTimeStep(int timeStep)
        {
            // Out-of-range requests are ignored, including any step at all when the combo has not
            // been filled yet.
            if (timeStep < 0 || timeStep >= cmbTime.Items.Count) return;
            // Setting SelectedIndex to the value it already holds raises no change event, so the
            // handler is called directly to make sure the chart is still redrawn for that step.
            if (cmbTime.SelectedIndex != timeStep) cmbTime.SelectedIndex = timeStep;
            else cmbTime_SelectedIndexChanged(cmbTime, EventArgs.Empty);
        }
        /// <summary>
        /// Shares ApplyWorkspaceCloseState with FormClosing; that method's guard flag keeps the
        /// work from running twice when both paths fire.
        /// </summary>
        void IGraphWorkspaceDocument.OnWorkspaceClosing() => ApplyWorkspaceCloseState();
        /// <summary>
        /// Rebuilds the graph in place from its own captured state; the work is synchronous and the
        /// task is already complete when returned.
        /// </summary>
        Task IGraphWorkspaceDocument.RefreshWorkspaceDataAsync()
        {
            // Stops any auto-forward or auto-backward loop first, so the loop does not keep
            // stepping the combo while the data underneath it is replaced.
            m_bStop = true;
            // State is captured before the series are cleared, because the capture reads chart
            // options, checkbox states and the checked scenario nodes.
            GraphInfo info = CaptureWorkspaceGraphInfo();
            chart.Series.Clear();
            m_pOutput = null;
            // With a GraphInfo, InitCore tolerates an empty output table, so this throw mainly
            // covers a missing pump, model or curve, or an inactive pump.
            if (!Init(info)) throw new InvalidOperationException($"Pump Operations could not refresh pump '{m_sID}' in the current scenario. Check the pump curve and simulation outputs.");
            return Task.CompletedTask;
        }
        /// <summary>
        /// Snapshot used both for saving and for refreshing. Scenarios keeps only checked, named
        /// nodes that are not greyed, so the current scenario, which is always greyed and checked,
        /// is never stored; an empty tree gives an empty list.
        /// </summary>
        public GraphInfo CaptureWorkspaceGraphInfo() => new GraphInfo
        {
            GraphType = GraphType.PumpEfficiency,
            AssetType = (int)WaterAssetType.PUMP,
            AssetId = m_sID,
            Parameter = "Headloss",
            PumpShowAllow = chkAllowableRange.Checked,
            PumpShowPrefer = chkPreferredRange.Checked,
            PumpScatterPlot = chkScatterPlot.Checked,
            Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions, captureData: true),
            Scenarios = treeScenario.Nodes.Count == 0 ? new List<string>() : GetAllNodes(treeScenario.Nodes[0]).Where(node => node.Checked && node.ForeColor != SystemColors.GrayText && !string.IsNullOrWhiteSpace(node.Name)).Select(node => node.Name).ToList()
        };

        /// <summary>
        /// The pump being shown; the Apply buttons write range edits straight into this object.
        /// </summary>
        Pump  m_pAsset = null;
        string m_sID = null;
        string m_sDescription = null;
        /// <summary>
        /// Head curve points from the pump's curve; InitCore fails rather than leave this empty.
        /// </summary>
        List<CurvePoint> m_pPumpCurvePoints = null;
        /// <summary>
        /// Efficiency curve points, or null when the pump has no efficiency curve ID or the ID is
        /// not found; RefreshChart adds the secondary axis only when this holds points.
        /// </summary>
        List<CurvePoint> m_pPumpEffPoints = null;
        /// <summary>
        /// Holds at most one point, labelled "BEP", or null when no efficiency curve, a
        /// non-positive flow at peak efficiency, or a non-positive head.
        /// </summary>
        List<TSPoint> m_pPumpBestEffPoints = null;

        /// <summary>
        /// One dictionary per reported time step, indexed by the same position as the time combo;
        /// this form reads its "Flow" and "Headloss" keys.
        /// </summary>
        List<Dictionary<string, float>> m_pOutput = null;

        private FlowUnit m_nFlowUnit = FlowUnit.CMS;
        private PressureUnit m_nPressureUnit = PressureUnit.M;
        /// <summary>
        /// Index into m_pOutput and the time combo, not a number of seconds; InitCore overwrites
        /// the initial value with the model's active step.
        /// </summary>
        private int m_nTimeStep = 1;
        /// <summary>
        /// Chart options restored from a GraphInfo or settings; kept across re-inits unless a
        /// GraphInfo brings its own options.
        /// </summary>
        private GraphOptionInfo m_pGraphOptions = null;
        bool m_bAbsoluteValue = false;
        /// <summary>
        /// True while InitCore is filling controls, so cmbTime_SelectedIndexChanged ignores the
        /// selections it makes.
        /// </summary>
        bool m_bInit = false;
        /// <summary>
        /// Polled by the auto-play loops after every step; set by Stop, by refresh and by closing.
        /// </summary>
        bool m_bStop = false;
        private string m_workspaceScenario;
        /// <summary>
        /// Makes ApplyWorkspaceCloseState run once even though both the workspace and FormClosing
        /// call it.
        /// </summary>
        private bool m_workspaceCloseApplied;
        /// <summary>
        /// Set only after a range edit is applied to the pump, so closing marks the project dirty
        /// only when the asset really changed.
        /// </summary>
        bool m_bDirty = false;
        /// <summary>
        /// Divisor for flow when several identical pumps run in parallel, so each plotted point is
        /// per-pump flow against the shared head.
        /// </summary>
        int m_nPumpCount = 1;

        public frmPumpGraphEfficiency()
        {
            InitializeComponent();
            // KeyPreview routes key presses to the form's KeyDown handler before the focused
            // control sees them.
            this.KeyPreview = true;
        }

        /// <summary>
        /// Entry point for restoring a saved or workspace graph: looks the pump up by its stored ID
        /// in the current model and hands the GraphInfo on, so its checkbox states and scenario
        /// list are applied.
        /// </summary>
        public bool Init(GraphInfo pGraphInfo)
        {
            if (pGraphInfo == null) return false;
            if (pGraphInfo.AssetType != (int)WaterAssetType.PUMP) return false;

            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return false;
            // A wrong asset type in the GraphInfo is rejected above, so this lookup is only ever
            // for a pump ID.
            object pAsset = pModelInfo.GetModelElmInfo((WaterAssetType)pGraphInfo.AssetType, pGraphInfo.AssetId, 0, null, null);
            if (pAsset == null) return false;

            return Init(pAsset, true, pGraphInfo);
        }

        /// <summary>
        /// Wraps InitCore so m_bInit is cleared in the finally block even when InitCore returns
        /// early or throws, which would otherwise leave the time combo permanently ignored.
        /// </summary>
        public bool Init(object pAsset, bool bPopulateTree = true, GraphInfo pGraphInfo = null)
        {
            try
            {
                bool initialized = InitCore(pAsset, bPopulateTree, pGraphInfo);
                if (initialized)
                {
                    // The scenario the data was read from is recorded only on success, before
                    // listeners are told to re-read the caption.
                    m_workspaceScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                    WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
                }
                return initialized;
            }
            finally { m_bInit = false; }
        }

        /// <summary>
        /// Loads everything RefreshChart needs in order: options, pump, head curve, efficiency
        /// curve and BEP, output table, units, time combo and tree, then control states. Any
        /// failure before the output read shows a warning (or returns quietly) and leaves the
        /// previous chart in place.
        /// </summary>
        private bool InitCore(object pAsset, bool bPopulateTree, GraphInfo pGraphInfo)
        {
            string sPumpCuve = null;

            // Raised before any control is touched, because PopulateTimeCombo and the
            // SelectedIndex assignment below raise change events.
            m_bInit = true;

            var settings = AssetService.GetInstance().AssetRegInfo;
            // Options are restored on first use or when the caller supplies options; a plain asset
            // change keeps the user's current options.
            if (m_pGraphOptions == null || pGraphInfo?.Options != null)
                m_pGraphOptions = GraphOptionPersistence.Restore(pGraphInfo, settings);
            // Read before the pump checks, so even a failed Init updates the absolute-value flag
            // from the restored options.
            m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;

            if (pAsset == null) return false;
            if (!(pAsset is Pump)) return false;
            m_pAsset = (Pump)pAsset;
            // The model's active step becomes the starting index; it is clamped to the combo's
            // range further down.
            int nActiveTimeStep = ModelWrapper.GetActiveTimeStep();
            m_nTimeStep = nActiveTimeStep; 
            int nParts = 0;
            float rHeadOffset = 0;
            float rPowerFactor = 0f;

            bool bActive = true;
            var pPump = m_pAsset;

            m_sID = pPump.AssetId;
            m_sDescription = pPump.Description;
            sPumpCuve = pPump.PumpCurveId;
            if (string.IsNullOrEmpty(sPumpCuve))
            {
                ServiceModule.ShowMsg("The Pump Curve ID for the selected pump is empty.",MessageCategory.Warning);
                return false;
            }

            // The pump's network index is what selects this pump's rows inside the scenario's
            // output file.
            nParts = pPump.NetworkIndex;
            bActive = pPump.Active;
            m_nPumpCount = 1;
            // Only a fixed-pressure pump with a positive Parallel count is treated as a group:
            // Parallel 2 gives three pumps, so a total flow of 90 is plotted as 30.
            if (pPump.FixedPressurePump && pPump.Parallel > 0)
                m_nPumpCount = pPump.Parallel + 1;
            if (m_sDescription != null) m_sDescription = m_sDescription.Trim();

            if (!bActive)
            {
                ServiceModule.ShowMsg("Please select an active asset to view graph.", MessageCategory.Warning);
                return false;
            }

            if (settings == null) return false;
           
            WaterModelInfo  pWaterInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Warning);
                return false;
            }
            if (pWaterInfo.Curves == null || pWaterInfo.Curves.Count < 1)
            {
                ServiceModule.ShowMsg("Curve data is empty.", MessageCategory.Warning);
                return false;
            }
            // Curve lookup is by exact, case-sensitive ID match against the model's curve list.
            Curve pCurve = pWaterInfo.Curves.FirstOrDefault(p => p.ID == sPumpCuve);
            if (pCurve == null)
            {
                ServiceModule.ShowMsg("The specified Pump Curve ID '" + sPumpCuve + "' does not exist.",MessageCategory.Warning );
                return false;
            }
            // The head curve is mandatory; without points there is nothing to plot the operating
            // point against.
            m_pPumpCurvePoints = ModelWrapper.GetPumpCurve(pCurve);
            if (m_pPumpCurvePoints == null || m_pPumpCurvePoints.Count < 1)
            {
                ServiceModule.ShowMsg("Pump Curve '" + sPumpCuve + "' is empty or invalid.", MessageCategory.Warning);
                return false;
            }
            // Results from a previous pump are discarded before the new pump's efficiency curve is
            // read, so a pump without one shows no stale efficiency curve or BEP.
            if (m_pPumpEffPoints != null)
            {
                m_pPumpEffPoints.Clear();
                m_pPumpEffPoints = null;
            }
            if (m_pPumpBestEffPoints != null)
            {
                m_pPumpBestEffPoints.Clear();
                m_pPumpBestEffPoints = null;
            }

            // A missing efficiency curve only warns; the graph still opens with the head curve and
            // operating points.
            if(!string.IsNullOrEmpty(pPump.EfficCurveId))
            {
                Curve pCurveEff = pWaterInfo.Curves.FirstOrDefault(p => p.ID == pPump.EfficCurveId);
                if (pCurveEff == null)
                {
                    ServiceModule.ShowMsg("The specified Efficiency Curve ID '" + pPump.EfficCurveId + "' does not exist.", MessageCategory.Warning);
                }
                else
                {

                    m_pPumpEffPoints = ModelWrapper.GetCurvePoints(pCurveEff);
                    if (m_pPumpEffPoints!=null && m_pPumpEffPoints.Count> 0)
                    {
                        //Get the max point of eff curve, this is BEP
                        var maxpoint = m_pPumpEffPoints.MaxBy(p => p.Y);
                        // The BEP flow is the X of the efficiency point with the highest Y; for
                        // points (50,60), (100,78), (150,70) it is 100.
                        var bepFlow = maxpoint.X;
                        if (bepFlow > 0)
                        {
                            // The head at the BEP flow is taken from the head curve, not the
                            // efficiency curve, so the BEP marker sits on the pump curve.
                            var bepHead = ModelWrapper.GetPumpBEPHead(pCurve, bepFlow);
                            if (bepHead > 0)
                            {
                                m_pPumpBestEffPoints = new List<TSPoint>();
                                m_pPumpBestEffPoints.Add(new TSPoint { X = bepFlow, Y = bepHead, ID = "BEP" });
                            }
                        }

                    }
                }
            }

            string sActiveScenario = settings.ActiveScenario;
            // Reads the active scenario's time series for this pump, with head offset and power
            // factor both passed as zero and the settings' precisions.
            m_pOutput = AssetModule.ReadOutputTSData(sActiveScenario, (int)WaterAssetType.PUMP, nParts, rHeadOffset, rPowerFactor, true, settings.FlowPrecision, settings.OutputPrecision, settings.MSXPrecision, pGraphInfo == null);
            if (m_pOutput == null || m_pOutput.Count < 1)
            {
                // Opening from the asset with no output is a failure; restoring from a GraphInfo
                // continues with an empty table so the curves still show.
                if (pGraphInfo == null) return false;
                m_pOutput = new List<Dictionary<string, float>>();
            }

            m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
            m_nPressureUnit = ModelService.GetInstance().GetPressureUnit();
            // Filling the combo here raises SelectedIndexChanged, which m_bInit makes the handler
            // ignore.
            ModelWrapper.PopulateTimeCombo(cmbTime, true);
            // Clamps the model step into range: with 25 entries a step of 30 selects index 24 and
            // a negative step selects 0.
            if (cmbTime.Items.Count > 0) cmbTime.SelectedIndex = Math.Clamp(m_nTimeStep, 0, cmbTime.Items.Count - 1);
            // Re-inits after a map selection pass false so the user's checked scenarios survive.
            if (bPopulateTree) PopulateTree();
            Text = "Pump Operations - " + m_sID + (string.IsNullOrEmpty(m_sDescription) ? "" : ", " + m_sDescription);
            if (pGraphInfo != null)
            {
                // GraphInfo flags are written into the shared settings first so the checkbox
                // assignments below take them from there.
                settings.PumpShowPrefer = pGraphInfo.PumpShowPrefer;
                settings.PumpShowAllow = pGraphInfo.PumpShowAllow;
                settings.PumpScatterPlot = pGraphInfo.PumpScatterPlot;

                if (pGraphInfo.Scenarios != null && pGraphInfo.Scenarios.Count > 0)
                {
                    if (treeScenario.Nodes.Count > 0)
                    {
                        List<TreeNode> pList = GetAllNodes(treeScenario.Nodes[0]);
                       
                        // Only unchecked, non-greyed, named nodes whose Name is in the saved list
                        // get checked; each check raises AfterCheck and a redraw.
                        foreach (TreeNode pChildNode in pList)
                        {
                            if (pChildNode.Checked) continue;
                            if (pChildNode.ForeColor == SystemColors.GrayText) continue;
                            string sName = pChildNode.Name;
                            if (string.IsNullOrEmpty(sName)) continue;
                            if (pGraphInfo.Scenarios.Contains(sName))
                            {
                                pChildNode.Checked = true;
                            }
                        }
                    }

                }

            }

            // Assigning Checked raises CheckedChanged when the value differs, which redraws; the
            // text boxes show the pump's stored ranges.
            chkPreferredRange.Checked = settings.PumpShowPrefer;
            txtPreferredMin.Text = pPump.MinPrefer.ToString();
            txtPreferredMax.Text = pPump.MaxPrefer.ToString();

            // The allowable group mirrors the preferred group; the range boxes are filled even
            // while disabled.
            chkAllowableRange.Checked = settings.PumpShowAllow;
            txtAllowableMin.Text = pPump.MinAllow.ToString();
            txtAllowableMax.Text = pPump.MaxAllow.ToString();
            chkScatterPlot.Checked = settings.PumpScatterPlot;

            // Enables or disables the range inputs to match the checkboxes just set, in case no
            // CheckedChanged event fired.
            CheckOpRangeStatus();
            // Final redraw with automatic Y range, whether or not checkbox events already redrew.
            RefreshChart(false, 0.0, 0.0);
            m_bInit = false;

            return true;
        }

        /// <summary>
        /// Rebuilds the scenario tree from the registry as a Base root plus descendants linked by
        /// each scenario's parent name; does nothing when no scenarios are listed.
        /// </summary>
        private void PopulateTree()
        {
            List<ScenarioInfo> pList1 = AssetService.GetInstance().GetScenarioInfos();
            if (pList1 == null || pList1.Count < 1) return;

            string sActiveSenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;


            treeScenario.Nodes.Clear();
            treeScenario.CheckBoxes = true;

            // Node Name carries the plain scenario name used for saving and restoring, while Text
            // may gain a "(Current)" suffix.
            TreeNode rootNode = new TreeNode { Name = "Base", Text = "Base" };
            // An empty or "Base" (any case) active scenario marks the root as current: greyed,
            // checked and locked by the Before handlers.
            if (string.IsNullOrEmpty(sActiveSenario) || sActiveSenario.ToUpper() == "BASE")
            {
                rootNode.ForeColor = SystemColors.GrayText;
                rootNode.Checked = true;
                rootNode.Text = "Base (Current)";
            }

            treeScenario.Nodes.Add(rootNode);

            // Top-level scenarios are those whose parent is "BASE" in any case.
            List<ScenarioInfo> pList2 = pList1.Where(p => p.Parenent.ToUpper() == "BASE").ToList();

            // With no children the method returns before ExpandAll, leaving only the root.
            if (pList2.Count < 1) return;

            AddBranchNodes(pList1, pList2, rootNode, sActiveSenario);

            treeScenario.ExpandAll();
        }

        /// <summary>
        /// Depth-first: each scenario is added under its parent node, then its own children are
        /// found by a case-insensitive parent match and added under it.
        /// </summary>
        private void AddBranchNodes(List<ScenarioInfo> pAllScenarios, List<ScenarioInfo> pList, TreeNode pParentNode, string sActiveScenario)
        {
            foreach (ScenarioInfo pItem in pList)
            {
                string sName = pItem.Name;
                if (string.IsNullOrEmpty(sName)) continue;

                TreeNode pChildNode = new TreeNode { Name = sName, Text = sName };
                // The current scenario is matched case-insensitively and gets the same greyed,
                // checked, locked treatment as a current Base.
                if (!string.IsNullOrEmpty(sActiveScenario) && sName.ToUpper() == sActiveScenario.ToUpper())
                {
                    pChildNode.ForeColor = SystemColors.GrayText;
                    pChildNode.Checked = true;
                    pChildNode.Text = sName + " (Current)";
                }

                pParentNode.Nodes.Add(pChildNode);

                // Children are found by scanning the whole list, so each level costs one pass over
                // all scenarios.
                List<ScenarioInfo> pList1 = pAllScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();
                if (pList1 == null || pList1.Count < 1) continue;
                AddBranchNodes(pAllScenarios, pList1, pChildNode, sActiveScenario);
            }
        }

        /// <summary>
        /// Returns the single operating point for one time step as per-pump flow against absolute
        /// head; null when flow is zero or on error, empty when the step is past the table's end.
        /// </summary>
        private List<TSPoint> GetDatapoints(List<Dictionary<string, float>> m_pOutput, int nTimeStep, int nPumpCount = 1)
        {
            try
            {
                List<TSPoint> pList = new List<TSPoint>();
                // A table of 25 entries serves steps 0 to 24; step 25 gives an empty list.
                if (m_pOutput != null && m_pOutput.Count >= nTimeStep + 1)
                {
                    // Dividing before the zero test means any non-zero total flow yields a point;
                    // 0 flow drops it.
                    float rFlow = m_pOutput[nTimeStep]["Flow"] / nPumpCount;
                    // Returning null rather than an empty list makes the Current Time series bind
                    // to no data.
                    if (rFlow == 0) return null;
                    float rHead = m_pOutput[nTimeStep]["Headloss"];

                    // Head is plotted as an absolute value so a negative stored headloss still
                    // lands on the positive head axis.
                    rHead = Math.Abs(rHead);


                    pList.Add(new TSPoint
                    {
                        X = rFlow,
                        Y = rHead
                    });

                 
                }

                return pList;
            }
            catch (Exception oE)
            {
                ServiceModule.ShowMsg(oE.Message, MessageCategory.Warning);
                return null;
            }
        }

        /// <summary>
        /// Same conversion as GetDatapoints, applied to every time step for the scatter series;
        /// zero-flow steps are skipped instead of ending the list.
        /// </summary>
        private List<TSPoint> GetAllDatapoints(List<Dictionary<string, float>> m_pOutput, int nPumpCount)
        {
            try
            {
                List<TSPoint> pList = new List<TSPoint>();
               
                foreach(var dicTime in m_pOutput)
                {
                    float rFlow = dicTime["Flow"] / nPumpCount;
                    // Skipping keeps an idle pump from adding points at zero flow.
                    if (rFlow == 0) continue;
                    float rHead = dicTime["Headloss"];

                    rHead = Math.Abs(rHead);


                    pList.Add(new TSPoint
                    {
                        X = rFlow,
                        Y = rHead
                    });
                }

                return pList;
            }
            catch (Exception oE)
            {
                ServiceModule.ShowMsg(oE.Message, MessageCategory.Warning);
                return null;
            }
        }
        /// <summary>
        /// Pre-order list of a node and all descendants, root first; used for both capturing and
        /// restoring checked scenarios.
        /// </summary>
        private List<TreeNode> GetAllNodes(TreeNode root)
    {
         List<TreeNode> nodes = new List<TreeNode>();
        nodes.Add(root);
        foreach (TreeNode node in root.Nodes)
            nodes.AddRange(GetAllNodes(node));
        return nodes;
    }

        /// <summary>
        /// Picks a named system colour from the KnownColor values between index 28 and the second
        /// to last, since the upper bound of Next is exclusive.
        /// </summary>
        Color GetRandomColor()
        {
            Random randomGen = new Random();
            KnownColor[] names = (KnownColor[])Enum.GetValues(typeof(KnownColor));
            KnownColor randomColorName = names[randomGen.Next(28,names.Length-1)];
            return Color.FromKnownColor(randomColorName);
        }

        /// <summary>
        /// Rebuilds the chart from scratch from the loaded fields and current checkbox states;
        /// bSetRange pins the Y axis to rMax and rMin, otherwise the Y axis auto-scales.
        /// </summary>
        private void RefreshChart(bool bSetRange = false, double rMax = 0.0d, double rMin = 0.0d)
        {
            // Raised before the early returns so the caption follows the time combo even when
            // nothing can be drawn.
            WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
            // Without output or a head curve the chart is emptied rather than left showing another
            // pump.
            if (m_pOutput == null || m_pPumpCurvePoints == null) { chart.Series.Clear(); return; }
            var settings = AssetService.GetInstance().AssetRegInfo; if (settings == null) return;
            // The current point is computed before the series are cleared; m_nTimeStep must index
            // m_pOutput.
            List<TSPoint> pList = GetDatapoints(m_pOutput, m_nTimeStep, m_nPumpCount);
            string sLabel = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, "Head");

            // Series are added in a fixed order: pump curve, optional all-times scatter, current
            // time, optional efficiency curve, then BEP, so later series draw over earlier ones.
            chart.Series.Clear();
            Series seriesPumpCurve = new Series("Pump Curve", ViewType.ScatterLine);
            seriesPumpCurve.DataSource = m_pPumpCurvePoints;
            chart.Series.Add(seriesPumpCurve);
            seriesPumpCurve.ArgumentScaleType = ScaleType.Numerical;
            seriesPumpCurve.ArgumentDataMember = "X";
            seriesPumpCurve.ValueScaleType = ScaleType.Numerical;
            seriesPumpCurve.ValueDataMembers.AddRange(new string[] { "Y" });

            // All time steps are drawn as small grey points beneath the larger red current-time
            // marker added next.
            if (chkScatterPlot.Checked)
            {
                List<TSPoint> pListAll = GetAllDatapoints(m_pOutput, m_nPumpCount);

                Series seriesAll = new Series("All Times", ViewType.Point);
                seriesAll.DataSource = pListAll;
                chart.Series.Add(seriesAll);
                seriesAll.ArgumentScaleType = ScaleType.Numerical;
                seriesAll.ArgumentDataMember = "X";
                seriesAll.ValueScaleType = ScaleType.Numerical;
                seriesAll.ValueDataMembers.AddRange(new string[] { "Y" });
                seriesAll.View.Color = Color.Gray;
                ((PointSeriesView)seriesAll.View).PointMarkerOptions.Size = 8;
            }

            // A null or empty list here leaves the series with no points but still present in the
            // chart.
            Series seriesCurrentTime = new Series("Current Time", ViewType.Point);
            seriesCurrentTime.DataSource = pList;
            chart.Series.Add(seriesCurrentTime);
            seriesCurrentTime.ArgumentScaleType = ScaleType.Numerical;
            seriesCurrentTime.ArgumentDataMember = "X";
            seriesCurrentTime.ValueScaleType = ScaleType.Numerical;
            seriesCurrentTime.ValueDataMembers.AddRange(new string[] { "Y" });
            seriesCurrentTime.View.Color = Color.IndianRed;
            ((PointSeriesView)seriesCurrentTime.View).PointMarkerOptions.Size = 16;

            // Configure the axes
            var diagram = (XYDiagram)chart.Diagram;
            diagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisX.Title.Alignment = StringAlignment.Center;
            diagram.AxisX.Title.Text = "Flow (" + m_nFlowUnit.ToString().ToLower() + ")";

            diagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisY.Title.Alignment = StringAlignment.Center;
            diagram.AxisY.Title.Text = "Head" +" (" + sLabel  + ")";
            diagram.AxisY.WholeRange.AlwaysShowZeroLevel = true;
            diagram.AxisX.WholeRange.SideMarginsValue = 0;


            // Secondary axes are cleared on every redraw so repeated refreshes do not stack extra
            // efficiency axes.
            diagram.SecondaryAxesY.Clear();

            var seAxisY2 = new SecondaryAxisY("SecondaryY");

            // The secondary axis is attached only when efficiency points exist; the efficiency
            // series is bound to it so percent values do not share the head scale.
            if (m_pPumpEffPoints != null && m_pPumpEffPoints.Count > 0)
            {
                seAxisY2.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
                seAxisY2.Title.Alignment = StringAlignment.Center;
                seAxisY2.Title.Text = "Pump Efficiency (%)";
                seAxisY2.WholeRange.AlwaysShowZeroLevel = true;

                string sCurveName = "Pump Efficiency Curve";
                Series seriesPumpEffCurve = new Series(sCurveName, ViewType.ScatterLine);
                seriesPumpEffCurve.DataSource = m_pPumpEffPoints;
                chart.Series.Add(seriesPumpEffCurve);
                seriesPumpEffCurve.ArgumentScaleType = ScaleType.Numerical;
                seriesPumpEffCurve.ArgumentDataMember = "X";
                seriesPumpEffCurve.ValueScaleType = ScaleType.Numerical;
                seriesPumpEffCurve.ValueDataMembers.AddRange(new string[] { "Y" });
                seriesPumpEffCurve.ValueDataMembersSerializable = "Y";
                seriesPumpEffCurve.View.Color = Color.FromArgb(0x92, 0xD0, 0x50);

               
                diagram.SecondaryAxesY.Add(seAxisY2);
                ((XYDiagramSeriesViewBase)seriesPumpEffCurve.View).AxisY = seAxisY2;
            }

            // Added even when m_pPumpBestEffPoints is null, in which case it has no points; its
            // label shows each point's ID, which is "BEP".
            Series serieBestEffPoint = new Series("Best Efficiency Point", ViewType.Point);
            serieBestEffPoint.DataSource = m_pPumpBestEffPoints;
            chart.Series.Add(serieBestEffPoint);
            serieBestEffPoint.ArgumentScaleType = ScaleType.Numerical;
            serieBestEffPoint.ArgumentDataMember = "X";
            serieBestEffPoint.ValueScaleType = ScaleType.Numerical;
            serieBestEffPoint.ValueDataMembers.AddRange(new string[] { "Y" });
            serieBestEffPoint.View.Color = Color.FromArgb(0x54,0x8D,0xD4);
            ((PointSeriesView)serieBestEffPoint.View).PointMarkerOptions.Size = 14;
            serieBestEffPoint.LabelsVisibility = DevExpress.Utils.DefaultBoolean.True;
            serieBestEffPoint.Label.TextPattern = "{ID}";
           

            // Range lines are vertical flow lines on the X axis and are rebuilt each time from
            // scratch.
            diagram.AxisX.ConstantLines.Clear();
            // Positions come from the pump object, not the text boxes, so typed values appear only
            // after Apply copies them into the pump.
            if (chkAllowableRange.Checked)
            {
                ConstantLine constLine0 = new ConstantLine("Min Allowable");
                diagram.AxisX.ConstantLines.Add(constLine0);
                // the position of constant line
                constLine0.AxisValue = m_pAsset.MinAllow;
                constLine0.Visible = true;
                constLine0.ShowInLegend = false;
                constLine0.ShowBehind = false;
                constLine0.Title.Visible = true;
                constLine0.Title.Text = "Min Allowable Operation";
                constLine0.Title.Alignment = ConstantLineTitleAlignment.Near;
                constLine0.Color = Color.Orange;
                constLine0.LineStyle.DashStyle = DashStyle.Dot;
                constLine0.LineStyle.Thickness = 2;

                // Create a line using the ConstantLine class
                ConstantLine constLine1 = new ConstantLine("Max Allowable");
                diagram.AxisX.ConstantLines.Add(constLine1);
                // the position of constant line
                constLine1.AxisValue = m_pAsset.MaxAllow;
                constLine1.Visible = true;
                constLine1.ShowInLegend = false;
                constLine1.ShowBehind = false;
                constLine1.Title.Visible = true;
                constLine1.Title.Text = "Max Allowable Operation";
                constLine1.Title.Alignment = ConstantLineTitleAlignment.Near;
                constLine1.Color = Color.Orange;
                constLine1.LineStyle.DashStyle = DashStyle.Dot;
                constLine1.LineStyle.Thickness = 2;
            }
            if(chkPreferredRange.Checked)
            {
                ConstantLine constLine00 = new ConstantLine("Min Preferred");
                diagram.AxisX.ConstantLines.Add(constLine00);
                // the position of constant line
                constLine00.AxisValue = m_pAsset.MinPrefer;
                constLine00.Visible = true;
                constLine00.ShowInLegend = false;
                constLine00.ShowBehind = false;
                constLine00.Title.Visible = true;
                constLine00.Title.Text = "Min Preferred Operation";
                constLine00.Title.Alignment = ConstantLineTitleAlignment.Near;
                constLine00.Color = Color.Green;
                constLine00.LineStyle.DashStyle = DashStyle.Dot;
                constLine00.LineStyle.Thickness = 2;

                // Create a line using the ConstantLine class
                ConstantLine constLine11 = new ConstantLine("Max Preferred");
                diagram.AxisX.ConstantLines.Add(constLine11);
                // the position of constant line
                constLine11.AxisValue = m_pAsset.MaxPrefer;
                constLine11.Visible = true;
                constLine11.ShowInLegend = false;
                constLine11.ShowBehind = false;
                constLine11.Title.Visible = true;
                constLine11.Title.Text = "Max Preferred Operation";
                constLine11.Title.Alignment = ConstantLineTitleAlignment.Near;
                constLine11.Color = Color.Green;
                constLine11.LineStyle.DashStyle = DashStyle.Dot;
                constLine11.LineStyle.Thickness = 2;
            }

           



            diagram.EnableAxisXZooming = true;

            // Pinned ranges come from the options dialog; otherwise Auto lets the chart fit the
            // data, always including zero as set above.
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
        /// Converts a time series to chart points with X in units of nTimeStep seconds: with the
        /// default 3600, a point at 5400 s has X 1.5; Y is made absolute when the absolute-value
        /// option is on.
        /// </summary>
        private List<TSPoint> GetDatapoints(List<TMDataPoint> pList, string sParameter,int nTimeStep=3600)
        {
            if (string.IsNullOrEmpty(sParameter)) return null;

            try
            {
                List<TSPoint> pList1 = new List<TSPoint>();

                if (pList != null && pList.Count > 0)
                {
                    for (int i = 0; i < pList.Count; i++)
                    {
                        float rY = (float)pList[i].Value;
                        if (m_bAbsoluteValue)
                        {
                            rY = Math.Abs(rY);
                        }

                        int nSeconds = pList[i].Time.GetSeconds();
                        // The division is done in double so partial steps keep their fraction
                        // instead of truncating.
                        double rX = (double)(nSeconds) / nTimeStep;

                        pList1.Add(new TSPoint
                        {
                            X = rX,
                            Y = rY
                        });

                    }
                }

                return pList1;
            }
            catch (Exception oE)
            {
                ServiceModule.ShowMsg(oE.Message, MessageCategory.Warning);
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

        /// <summary>
        /// Selects this pump on the map by its ID and, when a feature is found, loads its
        /// attributes into the property window using the layer name from layer mapping 0.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(m_sID)) return;

            // Nothing happens if no feature matches the ID.
            Feature pFeature = await AssetModule.SelectAssetByID((int)WaterAssetType.PUMP, m_sID, true, true);
            if (pFeature != null)
            {

                var pList = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(0);
                await DocWinProperty.Instance.ReadAssetData((int)WaterAssetType.PUMP, m_sID, pFeature, pList.LayerName);
            }
        }

        /// <summary>
        /// Greyed nodes are the current scenario; cancelling selection and checking keeps that node
        /// checked and unchanged.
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
        /// Any change to a non-current scenario redraws with automatic Y range.
        /// </summary>
        private void treeScenario_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor) return;

            
            RefreshChart(false, 0.0d, 0.0d);

        }

        private void chkAbsoluteValue_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart(false, 0.0d, 0.0d);
        }

        private void chkShowZero_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart(false, 0.0d, 0.0d);
        }



        /// <summary>
        /// Opens the options dialog on a capture of the chart's current state and, on OK, applies
        /// the edited Y and X ranges, redrawing fully only when the data must be rebuilt.
        /// </summary>
        private void GraphOptions()
        {
            var diagram = (XYDiagram)chart.Diagram;
            if (diagram == null) return;
            var settings = AssetService.GetInstance().AssetRegInfo; if (settings == null) return;

            // Held before the dialog so a change of legend label field can be detected afterwards.
            GraphLegendLabelField? previousLegendLabelField = m_pGraphOptions.LegendLabelField;
            GraphOptionInfo current = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions, captureData: true);
            frmAssetGraphOptions frm = new frmAssetGraphOptions();
            // Cancel leaves m_pGraphOptions and the chart untouched.
            if (!frm.Init(current, m_bAbsoluteValue, false)) return;
            frm.ShowDialog(this);
            if (!frm.m_bOK) return;
            // Stored as a copy so later edits to the captured object do not change the kept
            // options.
            m_pGraphOptions = current.Copy();
            // An absolute-value toggle or legend field change needs new series, so the chart is
            // rebuilt with the Y range pinned; otherwise only the Y range is updated.
            if (m_bAbsoluteValue != frm.m_bAbsoluteValue || previousLegendLabelField != m_pGraphOptions.LegendLabelField)
            {
                m_bAbsoluteValue = frm.m_bAbsoluteValue;
                RefreshChart(true, current.Max, current.Min);
            }
            else
            {
                diagram.AxisY.WholeRange.MaxValue = current.Max;
                diagram.AxisY.WholeRange.MinValue = current.Min;
            }
            // The X range is applied only when valid, so MaxX 0 and MinX 0 leave the X axis as it
            // was.
            if (current.MaxX > current.MinX)
            {
                diagram.AxisX.WholeRange.MaxValue = current.MaxX;
                diagram.AxisX.WholeRange.MinValue = current.MinX;
            }
        }

        /// <summary>
        /// Right-click anywhere on the chart opens the options dialog.
        /// </summary>
        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;
            GraphOptions();
        }

        /// <summary>
        /// Pins the Y axis and removes its side margins so the plotted range ends exactly at rMin
        /// and rMax.
        /// </summary>
        private void SetMaxMinRange(double rMax,double rMin)
        {
            var diagram = (XYDiagram)chart.Diagram;
            if (diagram == null) return;

            diagram.AxisY.WholeRange.MaxValue = rMax;
            diagram.AxisY.WholeRange.MinValue = rMin;
            diagram.AxisY.WholeRange.SideMarginsValue = 0.0d;
        }

        /// <summary>
        /// Builds a table of time, flow and absolute head per reported step for the active scenario
        /// and shows it in the report window; nothing happens without output.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            if (m_pOutput == null || m_pOutput.Count < 1) return;

            string sFlowLabel = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, "Flow");
            string sHeadLabel = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, "Head");

            string sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sActiveScenario)) sActiveScenario = "Base";

            WaterModelInfo pWaterInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterInfo == null) return;

            try
            {
                List<TSDataInfo> pList = new List<TSDataInfo>();
              

                // Times are rebuilt from the model's report start and step rather than stored with
                // the output rows.
                int nReportTimeStep = pWaterInfo.OptionTime.GetReportTimeStep();
                int nTI = pWaterInfo.OptionTime.GetTotalDuration();
                int nRSTime = pWaterInfo.OptionTime.GetReportStartTime();
                int nIndex = 0;
                // One row per output entry until the time passes the total duration: with start 0,
                // step 3600 and duration 86400, rows cover 0 to 86400, so 25 rows even if more
                // entries exist.
                while (nIndex < m_pOutput.Count)
                {
                   
                   

                    TSDataInfo pRecord = new TSDataInfo();

                    pRecord.ID = ModelUtl.GetTime(nRSTime, true);
                    pRecord.Field1 = m_pOutput[nIndex]["Flow"];
                    pRecord.Field2 = m_pOutput[nIndex]["Headloss"];
                    // Head is made positive like the chart's, while flow is reported as stored,
                    // without the per-pump division used on the chart.
                    if (pRecord.Field2 < 0) pRecord.Field2 = pRecord.Field2 * -1;

                    nIndex++;
                    nRSTime = nRSTime + nReportTimeStep;
                    pList.Add(pRecord);
                    // The row for the time that reaches the duration is added before the check
                    // breaks the loop.
                    if (nTI < nRSTime) break;
                }


                int nFieldCount = 0;
                // The report window takes 21 field descriptors; only Time, Flow and Head are made
                // visible here.
                FieldDisplayInfo[] pFields = new FieldDisplayInfo[21];
                for (int i = 0; i < 21; i++)
                {
                    pFields[i] = new FieldDisplayInfo();
                    pFields[i].Visible = false;
                }

                pFields[0].Visible = true;
                pFields[0].Caption = "Time";

                pFields[1].Visible = true;
                pFields[1].Caption = "Flow - " + sActiveScenario + (string.IsNullOrEmpty(sFlowLabel) ? "" : " (" + sFlowLabel + ")");

                pFields[2].Visible = true;
                pFields[2].Caption = "Head - " + sActiveScenario + (string.IsNullOrEmpty(sHeadLabel) ? "" : " (" + sHeadLabel + ")");

                frmGraphDataReport frm = new frmGraphDataReport();
                if (!frm.Init("Report - Pump Operations - " + m_sID + (string.IsNullOrEmpty(m_sDescription) ? "" : ", " + m_sDescription), pList, pFields)) return;
                frm.ShowDialog();
            }
            catch (Exception oE)
            {
                ServiceModule.ShowMsg(oE.Message, MessageCategory.Warning);
            }
        }

        private void btnGraphOptions_Click(object sender, EventArgs e)
        {
           GraphOptions();    
        }

        /// <summary>
        /// Switches the graph to a newly picked pump; the same ID, an empty ID or a non-pump is
        /// ignored.
        /// </summary>
        private void AfterAssetSelected(int nAssetType,string sAssetID)
        {
            string sID = sAssetID;

            if (string.IsNullOrEmpty(sID)) return;
            // Re-selecting the shown pump would only reload the same data.
            if (sID == m_sID) return;
            if (nAssetType != (int)WaterAssetType.PUMP) return;

            WaterModelInfo pModelInfo =  ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return;

            object pNode = pModelInfo.GetModelElmInfo((WaterAssetType)nAssetType, sID);

            // The tree is not rebuilt, so checked scenarios carry over to the new pump; a failed
            // Init keeps the old chart.
            Init(pNode, false);

        }

        /// <summary>
        /// Map pick of another pump; only one graph may own map selection at a time.
        /// </summary>
        private async void btnSelect_Click(object sender, EventArgs e)
        {
            var coordinator = GraphWorkspaceService.SelectionCoordinator;
            // If another graph already owns selection, that graph is brought forward instead of
            // starting a second pick.
            if (!coordinator.TryAcquire(this)) { if (coordinator.Owner != null) GraphWorkspaceService.ActivateGraph(coordinator.Owner); return; }
            ServiceModule.ShowMsg("Please select an asset on the map. Press Esc to cancel.", MessageCategory.Warning);
            try
            {
                string pickedId = await GraphWorkspaceService.SelectAssetWithWorkspaceHiddenAsync(this, AssetIDType.PUMP);
                // The form may close while waiting for the pick, so a disposed form is left alone.
                if (!IsDisposed && !string.IsNullOrWhiteSpace(pickedId))
                {
                    AfterAssetSelected((int)WaterAssetType.PUMP, pickedId);
                    ServiceModule.ShowMsg(GraphWorkspaceService.GetAssetSelectedMessage((int)WaterAssetType.PUMP, pickedId), MessageCategory.Warning);
                }
            }
            finally { coordinator.Release(this); }
        }


        /// <summary>
        /// Window close path; shares the one-time close work with the workspace path.
        /// </summary>
        private void frmAssetGraph_FormClosing(object sender, FormClosingEventArgs e)
        {
            ApplyWorkspaceCloseState();
        }

        /// <summary>
        /// Stops playback, cancels a pick this form owns, saves checkbox states to settings, and
        /// pushes applied range edits to the host.
        /// </summary>
        private void ApplyWorkspaceCloseState()
        {
            // Runs once, however many close paths reach it.
            if (m_workspaceCloseApplied) return;
            m_workspaceCloseApplied = true;
            // Ends any auto-play loop that is still pumping messages.
            m_bStop = true;
            GraphWorkspaceService.SelectionCoordinator.CancelIfOwner(this);
            var settings = AssetService.GetInstance().AssetRegInfo;
            if (settings != null)
            {
                settings.PumpShowAllow = chkAllowableRange.Checked;
                settings.PumpShowPrefer = chkPreferredRange.Checked;
                settings.PumpScatterPlot = chkScatterPlot.Checked;
            }
            // Only applied range edits mark the project dirty and refresh the twin data in the
            // property window.
            if (m_bDirty) ApplyPumpEditsToHost();
        }

        /// <summary>
        /// Project dirty flag plus property-window refresh, kept in its own method with inlining
        /// disabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyPumpEditsToHost() { Project.Current.SetDirty(true); if (DocWinProperty.Instance != null) DocWinProperty.Instance.RefreshTwinData(); }


        /// <summary>
        /// Saves this graph, with the chart designer layout, under a user-chosen name into the
        /// stored graph list, replacing an entry of the same name in any case.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            GraphInfo pGraphInfo = CaptureWorkspaceGraphInfo();
            // The layout is added only here, so workspace refresh captures do not carry it.
            pGraphInfo.ChartLayout = ChartDesignerLayoutManager.CaptureLayout(chart);
            frmCreateSavedGraph frm = new frmCreateSavedGraph();
            if (frm.Init(pGraphInfo))
            {
                frm.ShowDialog();
                if (!frm.m_bOK) return;

                if (string.IsNullOrEmpty(pGraphInfo.Name)) return;

                List<GraphInfo> pList = AssetService.GetInstance().GetGraphInfos();
                if (pList == null) pList = new List<GraphInfo>();
                // Name matching ignores case, so "Pump A" replaces "PUMP A".
                int index = pList.FindIndex(item => item.Name.ToUpper() == pGraphInfo.Name.ToUpper());
                bool created = true;
                if (index >= 0)
                {
                    pList[index] = pGraphInfo;
                    created = false;
                }
                else
                    pList.Add(pGraphInfo);

                // The data window is updated only after the list is saved: a new item is added, an
                // overwrite refreshes the existing items.
                if (AssetService.GetInstance().SaveGraphInfoToDB(pList))
                {
                    if (DocWinData.Instance != null)
                    {
                        if (created) DocWinData.Instance.AddGraphItem(pGraphInfo);
                        else DocWinData.Instance.UpdateGraphItems();
                    }
                }
            }
        }

        private void frmAssetGraph_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Clicking a series entry in the legend opens the chart designer; clicks elsewhere and 3D
        /// diagrams are ignored.
        /// </summary>
        private void chart_MouseClick(object sender, MouseEventArgs e)
        {
            if (chart.Diagram == null) return;
            if (chart.Diagram.GetType() == typeof(XYDiagram3D)) return;

            // Hit testing relies on RuntimeHitTesting, enabled for the chart in the designer file.
            ChartHitInfo hitInfo = chart.CalcHitInfo(e.X, e.Y);
            if (hitInfo == null) return;
            if (!hitInfo.InLegend) return;

            var series = hitInfo.Series;
            if (series == null) return;

            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        private void btnGraphStyle_Click(object sender, EventArgs e)
        {
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        /// <summary>
        /// Renders the chart at its current on-screen size into a bitmap and puts it on the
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
        /// Steps the time combo back one entry every 200 ms until the first entry or until m_bStop
        /// is set; each step redraws through SelectedIndexChanged.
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
                    if (m_bStop)
                    {
                        break;
                    }

                    // The loop runs on the UI thread, so the sleep is the playback delay.
                    System.Threading.Thread.Sleep(200);
                    cmbTime.SelectedIndex = cmbTime.SelectedIndex - 1;
                    // DoEvents lets the redraw paint and lets a Stop click or close set m_bStop
                    // between steps.
                    System.Windows.Forms.Application.DoEvents();

                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Single step back; does nothing at the first entry.
        /// </summary>
        private void btnBackward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex <= 0) return;
            cmbTime.SelectedIndex = cmbTime.SelectedIndex - 1;
        }

        /// <summary>
        /// Single step forward; does nothing at the last entry.
        /// </summary>
        private void btnForward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex >= cmbTime.Items.Count - 1) return;
            cmbTime.SelectedIndex = cmbTime.SelectedIndex + 1;
        }

        /// <summary>
        /// Mirror of auto-backward, stepping forward until the last entry or until m_bStop is set.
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
                    if (m_bStop)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                    cmbTime.SelectedIndex = cmbTime.SelectedIndex + 1;
                    System.Windows.Forms.Application.DoEvents();

                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Only sets the flag; the running loop sees it after its next DoEvents.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            m_bStop = true;

        }

        /// <summary>
        /// Makes the selected entry the current time step and redraws the operating point.
        /// </summary>
        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selections made while Init fills the combo are ignored; InitCore redraws itself at
            // the end.
            if (m_bInit) return;
            // With fewer than two entries there is no other step to move to, so nothing is
            // redrawn.
            if (cmbTime.Items.Count < 2) return;
            if (cmbTime.SelectedIndex < 0) return;

            // The combo index is used directly as the row index into m_pOutput.
            m_nTimeStep = cmbTime.SelectedIndex;

            RefreshChart(false, 0.0d, 0.0d);
            WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Range inputs and Apply buttons are usable only while their range is shown.
        /// </summary>
        private void CheckOpRangeStatus()
        {

            txtPreferredMin.Enabled = chkPreferredRange.Checked;
            txtPreferredMax.Enabled = chkPreferredRange.Checked;
            btnApplyPreferred.Enabled = chkPreferredRange.Checked;

            txtAllowableMin.Enabled = chkAllowableRange.Checked;
            txtAllowableMax.Enabled = chkAllowableRange.Checked;
            btnApplyAllowable.Enabled = chkAllowableRange.Checked;
        }

        /// <summary>
        /// Toggling a range shows or hides its lines and enables or disables its inputs.
        /// </summary>
        private void chkPreferredRange_CheckedChanged(object sender, EventArgs e)
        {
            CheckOpRangeStatus();
            RefreshChart(false, 0.0, 0.0);

        }

        private void chkAllowableRange_CheckedChanged(object sender, EventArgs e)
        {
            CheckOpRangeStatus();
            RefreshChart(false, 0.0, 0.0);
        }

        /// <summary>
        /// Copies the typed preferred range into the pump after checking max exceeds min, marks the
        /// form dirty and redraws the lines.
        /// </summary>
        private void btnApplyPreferred_Click(object sender, EventArgs e)
        {
            if (m_pAsset == null) return;

            // Unparsable text becomes 0, so a blank minimum with a valid maximum still passes.
            double r1 =  StringHandling.Str2Dbl(txtPreferredMin.Text, 0);
            double r2 = StringHandling.Str2Dbl(txtPreferredMax.Text, 0);

            // Equal values are rejected too: min 10 and max 10 fail, and both boxes revert to the
            // pump's stored values.
            if(r2 <= r1)
            {
               MessageBox.Show(this, "Invalid pump operation range.", "Pump Operations");
                txtPreferredMin.Text = m_pAsset.MinPrefer.ToString();
                txtPreferredMax.Text = m_pAsset.MaxPrefer.ToString();
                return;
            }

            // Writes straight into the model's pump object; the change reaches the project only
            // through m_bDirty on close.
            m_pAsset.MinPrefer = r1;
            m_pAsset.MaxPrefer = r2;
            m_bDirty = true;


            RefreshChart(false, 0.0, 0.0);


        }

        /// <summary>
        /// Same checks and write-back as the preferred range, applied to the pump's allowable
        /// limits.
        /// </summary>
        private void btnApplyAllowable_Click(object sender, EventArgs e)
        {
            if (m_pAsset == null) return;

            double r1 = StringHandling.Str2Dbl(txtAllowableMin.Text, 0);
            double r2 = StringHandling.Str2Dbl(txtAllowableMax.Text, 0);

            if (r2 <= r1)
            {
                MessageBox.Show(this, "Invalid pump operation range.", "Pump Operations");
                txtAllowableMin.Text = m_pAsset.MinAllow.ToString();
                txtAllowableMax.Text = m_pAsset.MaxAllow.ToString();
                return;
            }

            m_pAsset.MinAllow= r1;
            m_pAsset.MaxAllow = r2;
            m_bDirty = true;


            RefreshChart(false, 0.0, 0.0);
        }

        /// <summary>
        /// Redraws to add or remove the grey all-times series.
        /// </summary>
        private void chkScatterPlot_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart(false, 0.0, 0.0);

        }
    }
}
