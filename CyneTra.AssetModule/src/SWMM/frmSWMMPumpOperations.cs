/*
 * Loads one SWMM pump, finds its curve in the model and reads the simulated time series for the
 * pump and its upstream node, plus the downstream node for TYPE2 and TYPE4 curves. InitCore pairs
 * each step's pump flow with an X value chosen by curve type into m_pOutput and keeps the lowest
 * and highest positive flows as marker points. RefreshChart rebuilds every series from those
 * fields, the selected time step and the speed range held in the shared AssetRegInfo. The time
 * combo, playback buttons and workspace host move that step, and m_bInit mutes the combo handler
 * while InitCore runs. The form also saves its state as a GraphInfo, exports a tabular report, and
 * reloads on map selection or on a workspace refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using DevExpress.Charts.Native;
using DevExpress.XtraBars;
using DevExpress.XtraCharts;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;
using Microsoft.Win32;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// Workspace document that plots one pump's curve against its simulated operating points per
    /// time step. It adds Min/Max flow markers, or speed-scaled curves for TYPE4 pumps.
    /// </summary>
    public class frmSWMMPumpOperations : Form, IGraphWorkspaceDocument, IGraphWorkspacePersistable, IGraphWorkspaceTimeStepAware
    {
        /// <summary>
        /// Set only when InitCore receives a Pump. The method works through the local pPump, which
        /// is the same reference.
        /// </summary>
        private Pump m_pAsset;
        /// <summary>
        /// Pump ID. It is compared in AfterAssetSelected to ignore reselecting the same pump, and
        /// it appears in the title, tab caption, report title and saved GraphInfo.
        /// </summary>
        private string m_sID;
        /// <summary>
        /// Trimmed in InitCore. It feeds the window title and the tab tooltip, and null stays null.
        /// </summary>
        private string m_sDescription;
        /// <summary>
        /// Picks the X source for each operating point, the axis titles, speed-scaled curves versus
        /// Min/Max markers, and whether the speed group is visible.
        /// </summary>
        private PumpCurveType m_nPumpCurveType = PumpCurveType.TYPE0;
        /// <summary>
        /// Points of the pump's curve as read from the model. They are plotted as "Pump Curve" and,
        /// for TYPE4, scaled into the Min Speed and Max Speed curves.
        /// </summary>
        private List<CurvePoint> m_pPumpCurvePoints = null;
        /// <summary>
        /// Null when no positive flow was found. Otherwise it holds a single point labelled "Min
        /// Flow".
        /// </summary>
        private List<TSPoint> m_pMinFlowPoints = null;
        /// <summary>
        /// Null when no Max Flow marker applies. Otherwise it holds a single point labelled "Max
        /// Flow".
        /// </summary>
        private List<TSPoint> m_pMaxFlowPoints = null;
        /// <summary>
        /// One dictionary per kept step with keys "X" and "Y", where Y is the pump flow with its
        /// sign as read. It is null before the first load and during a workspace refresh, and
        /// RefreshChart then only clears the chart.
        /// </summary>
        private List<Dictionary<string, float>> m_pOutput;
        /// <summary>
        /// The enum order decides the US or metric unit labels, and the lower-cased name becomes
        /// the flow unit text.
        /// </summary>
        private SWMMFlowUnit m_nFlowUnit = SWMMFlowUnit.CFS;
        /// <summary>
        /// Filled by reference from ReadSWMMOutputTimeInfo in btnReport_Click. It is the base to
        /// which each report row's offset is added.
        /// </summary>
        private double m_nStartTime = 0;

        /// <summary>
        /// Index into both cmbTime and m_pOutput. InitCore seeds it from the model's active step,
        /// and the combo handler replaces it afterwards.
        /// </summary>
        private int m_nActiveTimeStep = 0;
        /// <summary>
        /// Restored from the saved options. It can be changed through the options dialog and is
        /// passed into every options capture, so it is stored with saved graphs.
        /// </summary>
        private bool m_bAbsoluteValue = false;
        private bool m_bInit = false;
        /// <summary>
        /// Polled by the two playback loops between steps. Stop, closing and a workspace refresh
        /// set it.
        /// </summary>
        private bool m_bStop = false;
        /// <summary>
        /// Set by a valid Apply in the speed range group. It is read once when the window closes.
        /// </summary>
        private bool m_bDirty = false;
        /// <summary>
        /// Null until the first InitCore. After that it is replaced only by a restore from saved
        /// options or by an accepted options dialog.
        /// </summary>
        private GraphOptionInfo m_pGraphOptions;
        /// <summary>
        /// Active scenario recorded after the last successful Init.
        /// </summary>
        private string m_workspaceScenario;
        private IContainer components = null;

        /// <summary>
        /// Controls built in InitializeComponent. toolStrip1, panelScenario, lblScenario and
        /// chkShowZero start hidden, so the scenario tree is filled but not shown.
        /// </summary>
        private ToolStrip toolStrip1;
        private ToolStripButton btnZoom;
        private Panel panel1;
        private ChartControl chart;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnOptions;
        private ToolStripButton btnMap;
        private Panel panelScenario;
        private TreeView treeScenario;
        private Panel panel3;
        private CheckBox chkShowZero;
        private Label lblScenario;
        private ToolStrip toolStrip2;
        private ToolStripButton btnSelect;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnReport;
        private ToolStripButton btnSave;
        private ToolStripButton btnCopy;
        private ToolStripButton btnDesigner;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btnAutoBackward;
        private ToolStripButton btnBackward;
        private ToolStripLabel lblTime;
        private ToolStripComboBox cmbTime;
        private ToolStripButton btnForward;
        private ToolStripButton btnAutoForward;
        private ToolStripButton btnStop;
        /// <summary>
        /// Holds the relative speed boxes and Apply button. CheckOpRangeStatus shows it only for
        /// TYPE4 curves.
        /// </summary>
        private GroupBox groupPumpSpeed;
        private Button btnAllowable;
        private TextBox txtMax;
        private Label lblAllowableMax;
        private TextBox txtMin;
        private Label lblAllowableMin;
        private TextBox txtCurveType;
        private Label label2;
        private TextBox txtCurveID;
        private Label label1;
        /// <summary>
        /// Starts from AssetRegInfo.PumpScatterPlot in InitCore and is written back there on close.
        /// When ticked, every nonzero step is drawn as a grey point.
        /// </summary>
        private CheckBox chkScatterPlot;

        public frmSWMMPumpOperations()
        {
            InitializeComponent();
            // The form sees key events before its focused child controls.
            this.KeyPreview = true;
        }

        /// <summary>
        /// Opens a saved graph. Only SWMM pump entries are accepted, and the pump must exist in the
        /// loaded model.
        /// </summary>
        public bool Init(GraphInfo pGraphInfo)
        {
            // Rejects a missing graph or a non-pump asset type before any model lookup.
            if (pGraphInfo == null) return false;
            if (pGraphInfo.AssetType != (int)SewerAssetType.SWMM_PUMP) return false;

            SWMMModelInfo pSWMMModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null) return false;

            // The saved asset ID is resolved against the currently loaded model. A pump that no
            // longer exists yields null and the load fails.
            object pAsset = pSWMMModelInfo.GetModelElmInfo((SewerAssetType)pGraphInfo.AssetType, pGraphInfo.AssetId);
            if (pAsset == null) return false;

            // Rebuilds the scenario tree, so InitCore can tick the scenarios listed in the saved
            // graph.
            return Init(pAsset, true, pGraphInfo);
        }
        /// <summary>
        /// Every path out of this wrapper clears m_bInit, including early returns and exceptions
        /// from InitCore. Otherwise cmbTime_SelectedIndexChanged would stay muted for the life of
        /// the window. The active scenario is recorded and WorkspacePresentationChanged raised only
        /// after a successful load.
        /// </summary>
        public bool Init(object pAsset, bool bPopulateTree = true, GraphInfo pGraphInfo = null)
        {
            try
            {
                // InitCore returns false for every validation failure. Each failure has already
                // shown its own message where one applies.
                bool bReturn = this.InitCore(pAsset, bPopulateTree, pGraphInfo);
                if (bReturn)
                {
                    // Read after the load, so it matches the scenario whose output was just
                    // plotted.
                    m_workspaceScenario = Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                    WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
                }

                return bReturn;
            }
            finally
            {
                m_bInit = false;
            }
        }

        private bool InitCore(object pAsset, bool bPopulateTree, GraphInfo pGraphInfo)
        {
            // Set before the time combo is filled and its index assigned. This keeps
            // cmbTime_SelectedIndexChanged from redrawing the chart while the curve, markers and
            // output are half rebuilt. The one redraw happens near the end, after every field is
            // set.
            m_bInit = true;
            AssetRegInfo pAssetRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            // Options are restored only on the first load or when the caller passes saved options.
            // A re-init from map selection passes no GraphInfo, so it keeps the options the user
            // already has.
            if (m_pGraphOptions == null || pGraphInfo?.Options != null)
                m_pGraphOptions = GraphOptionPersistence.Restore(pGraphInfo, pAssetRegInfo);

            // Read right after the possible restore, so the flag follows whichever options are now
            // current.
            m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;
            // Options may already have been restored above, so even a rejected asset can replace
            // m_pGraphOptions.
            if (pAsset == null) return false;
            if (!(pAsset is Pump)) return false;
            m_pAsset = (Pump)pAsset;
            // This may lie beyond the pump's time list. It is clamped when the combo index is set
            // further down.
            int nActiveTimeStep = ModelWrapper.GetActiveTimeStep();
            m_nActiveTimeStep = nActiveTimeStep;
            // nNetworkIndex and bActive are overwritten from the pump below. rMinValue stays 0 and
            // is passed to each output read.
            int nNetworkIndex = 0;
            float rMinValue = 0F;
            float rMaxValue = 0F;
            bool bActive = true;

            Pump pPump = m_pAsset;
            m_sID = pPump.AssetId;
            m_sDescription = pPump.Description;
            // Holds the curve ID that names an entry in the model's curve list. An empty ID stops
            // the load here.
            string sPumpCuve = pPump.Curve;
            if (string.IsNullOrEmpty(sPumpCuve))
            {
                Application.ServiceModule.ShowMsg("The Pump Curve ID for the selected pump is empty.", MessageCategory.Error);
                return false;
            }
            string sUpstreamNodeID = pPump.FromNodeId;
            if (string.IsNullOrEmpty(sUpstreamNodeID))
            {
                Application.ServiceModule.ShowMsg("The upstream node ID of the selected pump is empty.", MessageCategory.Error);
                return false;
            }

            nNetworkIndex = pPump.NetworkIndex;
            bActive = pPump.Active;

            // From this point on, m_pAsset, m_sID and m_sDescription already belong to the new
            // pump. Each later early return leaves them set without redrawing the chart.
            if (m_sDescription != null) m_sDescription = m_sDescription.Trim();

            if (bActive == false)
            {
                Application.ServiceModule.ShowMsg("Please select an active asset to view graph.", MessageCategory.Error);
                return false;
            }
            if (pAssetRegInfo == null) return false;

            SWMMModelInfo pSWMMModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null)
            {
                Application.ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Error);
                return false;
            }
            // A model with no curves at all fails here before the lookup by ID.
            if (pSWMMModelInfo.Curves == null || pSWMMModelInfo.Curves.Count < 1)
            {
                Application.ServiceModule.ShowMsg("Curve data is empty.", MessageCategory.Error);
                return false;
            }

            // The curve ID must match exactly. The first curve with that ID is used.
            Curve? pCurve = pSWMMModelInfo.Curves.FirstOrDefault(p => p.AssetId == sPumpCuve);
            if (pCurve == null)
            {
                Application.ServiceModule.ShowMsg("The specified Pump Curve ID '" + sPumpCuve + "' does not exist.", MessageCategory.Error);
                return false;
            }
            // An empty point list is treated like a missing curve, because nothing could be drawn
            // or scaled.
            m_pPumpCurvePoints = ModelWrapper.GetCurvePoints(pCurve);
            if (m_pPumpCurvePoints == null || m_pPumpCurvePoints.Count < 1)
            {
                Application.ServiceModule.ShowMsg("Pump Curve '" + sPumpCuve + "' is empty or invalid.", MessageCategory.Error);
                return false;
            }
            // The curve type decides what the X value of each operating point is. TYPE2 and TYPE4
            // use the head difference across the pump. TYPE0 uses the upstream node volume, and
            // TYPE1 and TYPE3 use the upstream node depth. The axis titles in RefreshChart and
            // btnReport_Click follow the same mapping.
            m_nPumpCurveType = pCurve.PumpType;

            // The read-only boxes are filled before the node and output checks. A later failure
            // can leave them showing the new curve.
            txtCurveID.Text = sPumpCuve;
            txtCurveType.Text = m_nPumpCurveType.ToString();

            // A negative result means the node ID is not in the model. The returned type is also
            // what selects which output series to read for the node.
            int nUpstreamAssetType = pSWMMModelInfo.GetNodeAssetTypeByID(sUpstreamNodeID);
            if (nUpstreamAssetType < 0)
            {
                Application.ServiceModule.ShowMsg("Upstream node '" + sUpstreamNodeID + "' could not be found.", MessageCategory.Error);
                return false;
            }

            string sScenario = pAssetRegInfo.ActiveScenario;
            // Reads the pump series of the active scenario. Each dictionary is later indexed by
            // "Flow", and a step without that key throws KeyNotFoundException out of Init.
            List<Dictionary<string, float>> results = AssetModule.ReadOutputTSData(sScenario, (int)SewerAssetType.SWMM_PUMP, m_sID, rMinValue, 0.0F, true, 0, pAssetRegInfo.FlowPrecision, 2); // all results

            if (results == null || results.Count < 1)
            {
                Application.ServiceModule.ShowMsg("The output data of Pump '" + m_sID + "' is empty.", MessageCategory.Error);
                return false;
            }

            // get the head of upstream node
            List<Dictionary<string, float>> pNodeResults = AssetModule.ReadOutputTSData(sScenario, nUpstreamAssetType, sUpstreamNodeID, rMinValue, 0.0F, true, 0, pAssetRegInfo.FlowPrecision, 2);

            if (pNodeResults == null || pNodeResults.Count < 1)
            {
                Application.ServiceModule.ShowMsg("The output data of upstream node '" + sUpstreamNodeID + "' is empty.", MessageCategory.Error);
                return false;
            }

            // Markers from a previously shown pump are dropped first. A pump with no positive flow
            // then shows no Min Flow or Max Flow marker instead of stale ones.
            if (m_pMinFlowPoints != null)
            {
                m_pMinFlowPoints.Clear();
                m_pMinFlowPoints = null;
            }
            if (m_pMaxFlowPoints != null)
            {
                m_pMaxFlowPoints.Clear();
                m_pMaxFlowPoints = null;
            }

            // -1 means no positive flow seen yet. Only flows above zero are compared, so the
            // sentinel can never clash with a real value.
            float rMinFlow = -1F;
            float rMaxFlow = -1F;
            // X holds the X coordinate of the Min Flow point and Y the X coordinate of the Max
            // Flow point. Neither one is a flow.
            float X = 0F;
            float Y = 0F;
            // A fresh list on every load, so steps from a previous pump never mix in.
            m_pOutput = new List<Dictionary<string, float>>();
            if (m_nPumpCurveType == PumpCurveType.TYPE4 || m_nPumpCurveType == PumpCurveType.TYPE2)
            {
                // Only head-based curves need the downstream node, so other types never fail on a
                // missing ToNodeId.
                string downstreamNodeID = pPump.ToNodeId;
                if (string.IsNullOrEmpty(downstreamNodeID))
                {
                    Application.ServiceModule.ShowMsg("The downstream node ID of the selected pump is empty.", MessageCategory.Error);
                    return false;
                }
                int nDownstreamAssetType = pSWMMModelInfo.GetNodeAssetTypeByID(downstreamNodeID);
                if (nDownstreamAssetType < 0)
                {
                    Application.ServiceModule.ShowMsg("Downstream node '" + downstreamNodeID + "' could not be found.", MessageCategory.Error);
                    return false;
                }
                // get the head of downstream node
                List<Dictionary<string, float>> pNodeDownstreamResults = AssetModule.ReadOutputTSData(sScenario, nDownstreamAssetType, downstreamNodeID, rMinValue, 0.0F, true, 0, pAssetRegInfo.FlowPrecision, 2);

                if (pNodeDownstreamResults == null || pNodeDownstreamResults.Count < 1)
                {
                    Application.ServiceModule.ShowMsg("The output data of downstream node '" + downstreamNodeID + "' is empty.", MessageCategory.Error);
                    return false;
                }

                // A step is kept only if both node result lists reach it. m_pOutput can therefore
                // be shorter than the pump results, and its indices match time steps only up to
                // that length.
                for (int nStep = 0; nStep < results.Count; nStep++)
                {
                    // Read for every pump step, even when the node lists are too short and the
                    // step is then skipped.
                    float pumpFlow = results[nStep]["Flow"];
                    if (pNodeResults.Count > nStep && pNodeDownstreamResults.Count > nStep)
                    {
                        // Downstream head minus upstream head. For example, 12.5 downstream and
                        // 10.0 upstream gives 2.5.
                        float diffHead = pNodeDownstreamResults[nStep]["Head"] - pNodeResults[nStep]["Head"];
                        Dictionary<string, float> pTempResults = new Dictionary<string, float>();
                        pTempResults["X"] = diffHead;
                        pTempResults["Y"] = pumpFlow;
                        m_pOutput.Add(pTempResults);
                        // Zero and reverse flows still go into m_pOutput for playback and the
                        // report, but never become the Min or Max marker.
                        if (pumpFlow > 0.0F)
                        {
                            // Strict less-than keeps the earliest step on a tie for the minimum.
                            // For the maximum, a tie keeps the higher head instead. Flows 3, 5, 5
                            // at heads 1.0, 2.0, 2.4 put Max Flow at (2.4, 5).
                            if (rMinFlow == -1 || pumpFlow < rMinFlow)
                            {
                                rMinFlow = pumpFlow;
                                X = diffHead;
                            }
                            if (rMaxFlow == -1)
                            {
                                rMaxFlow = pumpFlow;
                                Y = diffHead;
                            }
                            else
                            {
                                if (pumpFlow > rMaxFlow)
                                {
                                    rMaxFlow = pumpFlow;
                                    Y = diffHead;
                                }
                                else if (pumpFlow == rMaxFlow)
                                {
                                    if (diffHead > Y)
                                        Y = diffHead;
                                }
                            }
                        }
                    }
                }

                // rMinFlow is still -1 here unless at least one kept step had positive flow.
                if (rMinFlow > 0.0F)
                {
                    m_pMinFlowPoints = new List<TSPoint>();
                    TSPoint pt = new TSPoint();
                    pt.X = X;
                    pt.Y = rMinFlow;
                    pt.ID = "Min Flow";
                    m_pMinFlowPoints.Add(pt);
                }
                // In this branch Max Flow is added even when it equals Min Flow. A pump with one
                // constant positive flow shows both markers on the same spot.
                if (rMaxFlow > 0.0F)
                {
                    m_pMaxFlowPoints = new List<TSPoint>();
                    TSPoint pt = new TSPoint();
                    pt.X = Y;
                    pt.Y = rMaxFlow;
                    pt.ID = "Max Flow";
                    m_pMaxFlowPoints.Add(pt);
                }
            }
            else
            {
                // Volume and depth curves need only the upstream node. A step is kept when that
                // node's list reaches it, so the same shortening rule applies.
                for (int i = 0, count = results.Count; i < count; i++)
                {
                    float pumpFlow = results[i]["Flow"];
                    // For a curve type other than TYPE0, TYPE1 or TYPE3, the dictionary stays
                    // empty and headLine stays 0.
                    float headLine = 0F;
                    if (pNodeResults.Count > i)
                    {
                        Dictionary<string, float> pTempResults = new Dictionary<string, float>();
                        if (m_nPumpCurveType == PumpCurveType.TYPE0)
                        {
                            // TYPE0 plots flow against the upstream node's stored volume.
                            headLine = pNodeResults[i]["Volume"];
                            pTempResults["X"] = headLine;
                            pTempResults["Y"] = pumpFlow;
                        }
                        else if (m_nPumpCurveType == PumpCurveType.TYPE1)
                        {
                            // TYPE1 and TYPE3 both plot flow against upstream node depth.
                            headLine = pNodeResults[i]["Depth"];
                            pTempResults["X"] = headLine;
                            pTempResults["Y"] = pumpFlow;
                        }
                        else if (m_nPumpCurveType == PumpCurveType.TYPE3)
                        {
                            headLine = pNodeResults[i]["Depth"];
                            pTempResults["X"] = headLine;
                            pTempResults["Y"] = pumpFlow;
                        }
                        // Every kept step is added, including zero and reverse flow. Playback
                        // indices and report rows therefore line up with the kept steps.
                        m_pOutput.Add(pTempResults);
                        if (pumpFlow > 0.0F)
                        {
                            // The same min and max tie rules as the head-difference branch, with
                            // headLine as the X value.
                            if (rMinFlow == -1 || pumpFlow < rMinFlow)
                            {
                                rMinFlow = pumpFlow;
                                X = headLine;
                            }
                            if (rMaxFlow == -1)
                            {
                                rMaxFlow = pumpFlow;
                                Y = headLine;
                            }
                            else
                            {
                                if (pumpFlow > rMaxFlow)
                                {
                                    rMaxFlow = pumpFlow;
                                    Y = headLine;
                                }
                                else if (pumpFlow == rMaxFlow)
                                {
                                    if (headLine > Y)
                                        Y = headLine;
                                }
                            }
                        }
                    }
                }
                // The Min Flow marker is created whenever a positive flow exists, whatever the tie
                // situation for the maximum.
                if (rMinFlow > 0.0F)
                {
                    m_pMinFlowPoints = new List<TSPoint>();
                    TSPoint pt = new TSPoint();
                    pt.X = X;
                    pt.Y = rMinFlow;
                    pt.ID = "Min Flow";
                    m_pMinFlowPoints.Add(pt);
                }
                // Here Max Flow also has to exceed Min Flow. A constant positive flow shows only
                // the Min Flow marker.
                if (rMaxFlow > 0.0F && rMaxFlow > rMinFlow)
                {
                    m_pMaxFlowPoints = new List<TSPoint>();
                    TSPoint pt = new TSPoint();
                    pt.X = Y;
                    pt.Y = rMaxFlow;
                    pt.ID = "Max Flow";
                    m_pMaxFlowPoints.Add(pt);
                }
            }

            // Read after the output is built. It affects only the axis and report labels.
            m_nFlowUnit = ModelWrapper.GetSWMMFlowUnit();

            // populate timestep combo
            ModelWrapper.PopulateTimeCombo(cmbTime, true);
            // The model's active step may lie outside this pump's time list, so it is clamped. An
            // active step of 120 with 100 entries selects entry 99. m_bInit is still set, so this
            // selection does not redraw.
            if (cmbTime.Items.Count > 0)
                cmbTime.SelectedIndex = Math.Clamp(m_nActiveTimeStep, 0, cmbTime.Items.Count - 1);

            // A reload after map selection passes false, so the tree and its ticks stay as the
            // user left them.
            if (bPopulateTree == true)
                PopulateTree();

            // Example: ID "P1" with description "Lift" gives "Pump Operations - P1, Lift". A blank
            // description drops the comma part.
            this.Text = "Pump Operations - " + m_sID + (string.IsNullOrEmpty(m_sDescription) ? "" : (", " + m_sDescription));

            // Values from a saved graph overwrite the shared AssetRegInfo settings before the text
            // boxes and scatter check box are filled from them. They become the current speed
            // range and scatter setting for every reader of AssetRegInfo.
            if (pGraphInfo != null)
            {
                pAssetRegInfo.PumpMinSpeed = pGraphInfo.PumpMinSpeed;
                pAssetRegInfo.PumpMaxSpeed = pGraphInfo.PumpMaxSpeed;
                pAssetRegInfo.PumpScatterPlot = pGraphInfo.PumpScatterPlot;

                // Ticking is skipped when the tree is empty, which happens when no scenarios exist
                // or the tree was never built.
                if (pGraphInfo.Scenarios != null && pGraphInfo.Scenarios.Count > 0)
                {
                    if (treeScenario.Nodes.Count > 0)
                    {
                        // Walks the whole tree, root included, so Base can be ticked from the
                        // saved list like any branch.
                        List<TreeNode> pTreeNodes = GetAllNodes(treeScenario.Nodes[0]);
                        foreach (TreeNode pNode in pTreeNodes)
                        {
                            // Only nodes that are unchecked and not greyed are ticked from the
                            // saved list. Matching is by exact node Name. Each programmatic tick
                            // raises AfterCheck, which redraws the chart.
                            if (pNode.Checked == true) continue;
                            if (pNode.ForeColor == SystemColors.GrayText) continue;
                            string sName = pNode.Name;
                            if (string.IsNullOrEmpty(sName)) continue;

                            if (pGraphInfo.Scenarios.Contains(sName))
                            {
                                pNode.Checked = true;
                            }
                        }
                    }
                }
            }

            // Shows the stored range, whether it was just written from the saved graph or kept
            // from earlier.
            txtMin.Text = pAssetRegInfo.PumpMinSpeed.ToString();
            txtMax.Text = pAssetRegInfo.PumpMaxSpeed.ToString();
            chkScatterPlot.Checked = pAssetRegInfo.PumpScatterPlot;

            // Must run after m_nPumpCurveType is set, so the speed group matches the new pump's
            // curve type.
            CheckOpRangeStatus();

            RefreshChart();
            // Cleared here and again by the wrapper's finally block. The success path is therefore
            // unaffected by the wrapper.
            m_bInit = false;
            return true;
        }

        /// <summary>
        /// Base is always the root. The current scenario is greyed and checked, and the tree's
        /// Before handlers keep it from being unchecked or selected. With no scenarios the method
        /// returns before clearing, so existing nodes stay.
        /// </summary>
        private void PopulateTree()
        {
            // With no scenarios the method returns before clearing, as the summary notes, so a
            // stale tree survives.
            List<ScenarioInfo> scenarios = Application.AssetService.GetInstance().GetScenarioInfos();

            if (scenarios == null || scenarios.Count < 1)
                return;

            string activeScenario = Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            // Cleared only after the scenario list is known to be non-empty.
            treeScenario.Nodes.Clear();

            treeScenario.CheckBoxes = true;
            TreeNode root = new TreeNode() { Name = "Base", Text = "Base" };
            // An empty active scenario or "BASE" in any letter case marks the root as current.
            if (string.IsNullOrEmpty(activeScenario) || activeScenario.ToUpper() == "BASE")
            {
                root.ForeColor = SystemColors.GrayText;
                root.Checked = true;
                root.Text = "Base (Current)";
            }
            treeScenario.Nodes.Add(root);

            // Top-level branches are those whose Parenent is "BASE" in any case.
            List<ScenarioInfo> branchScenarios = scenarios.Where(p => p.Parenent.ToUpper() == "BASE").ToList();

            // When no branch exists, the tree holds just the root and is not expanded.
            if (branchScenarios.Count < 1)
                return;

            // Passes the full list, so every level can look up its own children.
            AddBranchNodes(scenarios, branchScenarios, root, activeScenario);

            treeScenario.ExpandAll();
        }
        /// <summary>
        /// Builds the tree depth first. A scenario's children are those whose parent matches its
        /// name, ignoring case.
        /// </summary>
        private void AddBranchNodes(List<ScenarioInfo> pAllScenarios, List<ScenarioInfo> pList, TreeNode pParentNode, string sActiveScenario)
        {
            foreach (ScenarioInfo pScenario in pList)
            {
                string sName = pScenario.Name;
                // A nameless scenario is skipped together with its whole subtree, because the
                // recursion starts only from nodes that were added.
                if (string.IsNullOrEmpty(sName)) continue;
                TreeNode pParentTreeNode = new TreeNode() { Name = sName, Text = sName };

                if (String.IsNullOrEmpty(sActiveScenario) == false)
                {
                    // Case-insensitive, matching the check PopulateTree uses for Base.
                    if (sName.ToUpper() == sActiveScenario.ToUpper())
                    {
                        pParentTreeNode.ForeColor = SystemColors.GrayText;
                        pParentTreeNode.Checked = true;
                        pParentTreeNode.Text = sName + " (Current)";
                    }
                }

                pParentNode.Nodes.Add(pParentTreeNode);

                // Each level rescans the entire scenario list for children.
                List<ScenarioInfo> pScenariosNew = pAllScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();

                if (pScenariosNew == null || pScenariosNew.Count < 1)
                    continue;

                AddBranchNodes(pAllScenarios, pScenariosNew, pParentTreeNode, sActiveScenario);
            }
        }
        /// <summary>
        /// Flow is plotted as a magnitude and zero-flow steps are left out. A flow of -2.3 plots at
        /// 2.3. After an error the message is shown and null is returned.
        /// </summary>
        private List<TSPoint> GetAllDatapoints(List<Dictionary<string, float>> m_pOutput)
        {
            try
            {
                // The parameter shadows the field of the same name, and RefreshChart passes the
                // field itself. A dictionary without "X" or "Y" lands in the catch, which shows
                // the message and binds a null list to the scatter series.
                List<TSPoint> pPoints = new List<TSPoint>();
                foreach (var pointDataDict in m_pOutput)
                {
                    // Each point keeps the step's X value. Only the flow is turned into a
                    // magnitude.
                    float pX = pointDataDict["X"];
                    float pY = pointDataDict["Y"];
                    pY = Math.Abs(pY);
                    if (pY == 0) continue;

                    pPoints.Add(new TSPoint { X = pX, Y = pY });
                }

                return pPoints;
            }
            catch (Exception ex)
            {
                Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return null;
            }
        }
        /// <summary>
        /// Returns an empty list when the step lies beyond the output or the flow is zero. The
        /// Current Time series is then blank rather than failing. With 10 entries, steps 0 to 9 are
        /// valid.
        /// </summary>
        private List<TSPoint> GetDatapoints(List<Dictionary<string, float>> m_pOutput, int nTimeStep)
        {
            try
            {
                List<TSPoint> pPoints = new List<TSPoint>();
                // The bound check is step + 1 <= Count. Step 10 against 10 entries yields an empty
                // list rather than an exception.
                if (m_pOutput != null && m_pOutput.Count >= (nTimeStep + 1))
                {
                    // Zero flow returns the empty list below, so no Current Time marker is drawn
                    // at a stopped pump.
                    float pX = m_pOutput[nTimeStep]["X"];
                    float pY = m_pOutput[nTimeStep]["Y"];
                    pY = Math.Abs(pY);
                    if (pY == 0) return pPoints;

                    pPoints.Add(new TSPoint { X = pX, Y = pY });
                }

                return pPoints;
            }
            catch (Exception ex)
            {
                Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Pre-order list that includes the root.
        /// </summary>
        private List<TreeNode> GetAllNodes(TreeNode root)
        {
            List<TreeNode> nodes = new List<TreeNode>();
            nodes.Add(root);
            foreach (TreeNode node in root.Nodes)
            {
                // Children are appended after their parent, in the order they appear in the tree.
                nodes.AddRange(GetAllNodes(node));
            }
            return nodes;
        }

        private Color GetRandomColor()
        {
            // A new generator is created on each call.
            Random _random = new Random();

            KnownColor[] colors = (KnownColor[])Enum.GetValues(typeof(KnownColor));
            // Random.Next excludes its upper bound, so the pick ranges from index 28 through the
            // second-to-last KnownColor value.
            KnownColor randomColor = colors[_random.Next(28, colors.Length - 1)];

            return Color.FromKnownColor(randomColor);
        }
        /// <summary>
        /// Every call rebuilds all series from scratch. The event is raised first so the workspace
        /// caption follows the selected time. The current-time point is added last.
        /// </summary>
        private void RefreshChart(bool bSetRange = false, double rMax = 0, double rMin = 0)
        {
            // Raised even when the method returns early below, so the host caption still refreshes
            // for an empty chart.
            WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
            // True before any successful load and during a workspace refresh, when m_pOutput is
            // set to null before Init runs.
            if (m_pOutput == null || m_pPumpCurvePoints == null)
            {
                chart.Series.Clear();
                return;
            }

            AssetRegInfo pAssetRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;

            // Computed from the current step before the series are rebuilt. It is bound last as
            // the Current Time series.
            List<TSPoint> pPoints = GetDatapoints(m_pOutput, m_nActiveTimeStep);
            string sAxisX = "X";
            string sAxisY = "X";
            // The enum name lower-cased, so CFS gives "(cfs)".
            string sFlowUnit = "(" + m_nFlowUnit.ToString().ToLower() + ")";
            // Relies on SWMMFlowUnit declaring the US units first, up to MGD. Any later unit gets
            // metric labels.
            bool bUS = m_nFlowUnit <= SWMMFlowUnit.MGD;
            if (m_nPumpCurveType == PumpCurveType.TYPE0)
            {
                sAxisX = "Volume " + (bUS ? "(ft3)" : "(m3)");
                sAxisY = "Flow " + sFlowUnit;
            }
            else if (m_nPumpCurveType == PumpCurveType.TYPE1)
            {
                sAxisX = "Depth " + (bUS ? "(ft)" : "(m)");
                sAxisY = "Flow " + sFlowUnit;
            }
            else if (m_nPumpCurveType == PumpCurveType.TYPE2)
            {
                sAxisX = "Head " + (bUS ? "(ft)" : "(m)");
                sAxisY = "Flow " + sFlowUnit;
            }
            else if (m_nPumpCurveType == PumpCurveType.TYPE3)
            {
                sAxisX = "Depth " + (bUS ? "(ft)" : "(m)");
                sAxisY = "Flow " + sFlowUnit;
            }
            else if (m_nPumpCurveType == PumpCurveType.TYPE4)
            {
                sAxisX = "Head " + (bUS ? "(ft)" : "(m)");
                sAxisY = "Flow " + sFlowUnit;
            }

            chart.Series.Clear();
            // The series binds to the list itself and reads the X and Y properties of each
            // CurvePoint.
            Series sSeriesPumpCurve = new Series("Pump Curve", ViewType.ScatterLine);
            sSeriesPumpCurve.DataSource = m_pPumpCurvePoints;
            chart.Series.Add(sSeriesPumpCurve);
            // Scale types and data members are set after the series is added. A numerical argument
            // axis keeps the points at their real X spacing.
            sSeriesPumpCurve.ArgumentScaleType = ScaleType.Numerical;
            sSeriesPumpCurve.ArgumentDataMember = "X";
            sSeriesPumpCurve.ValueScaleType = ScaleType.Numerical;
            sSeriesPumpCurve.ValueDataMembers.AddRange(new string[] { "Y" });

            // The scatter runs over every step of m_pOutput, so it can be slow for long
            // simulations, but the points are rebuilt on each redraw.
            if (chkScatterPlot.Checked)
            {
                List<TSPoint> pAllPoints = GetAllDatapoints(m_pOutput);
                Series sSeriesAll = new Series("All Times", ViewType.Point);
                sSeriesAll.DataSource = pAllPoints;
                chart.Series.Add(sSeriesAll);
                sSeriesAll.ArgumentScaleType = ScaleType.Numerical;
                sSeriesAll.ArgumentDataMember = "X";
                sSeriesAll.ValueScaleType = ScaleType.Numerical;
                sSeriesAll.ValueDataMembers.AddRange(new string[] { "Y" });
                sSeriesAll.View.Color = Color.Gray;
                ((PointSeriesView)sSeriesAll.View).PointMarkerOptions.Size = 8;
            }

            // Speed-scaled curves: head scales with the square of relative speed and flow
            // scales linearly. At speed 0.8, the point (10, 2) becomes (10 × 0.64 = 6.4, 1.6).
            // The speeds come from AssetRegInfo, so edits in the text boxes show only after Apply.
            if (m_nPumpCurveType == PumpCurveType.TYPE4 && m_pPumpCurvePoints != null)
            {
                // The min speed comes from the shared settings, not the text box. Example: speed
                // 0.5 turns the point (8, 4) into (2, 2).
                float rScale = (float)pAssetRegInfo.PumpMinSpeed;
                List<CurvePoint> pLimitedPoints = m_pPumpCurvePoints.Select(p => new CurvePoint
                {
                    X = p.X * rScale * rScale,
                    Y = p.Y * rScale
                }).ToList();
                Series sSeriesMin = new Series("Min Speed", ViewType.ScatterLine);
                sSeriesMin.DataSource = pLimitedPoints;
                chart.Series.Add(sSeriesMin);
                sSeriesMin.ArgumentScaleType = ScaleType.Numerical;
                sSeriesMin.ArgumentDataMember = "X";
                sSeriesMin.ValueScaleType = ScaleType.Numerical;
                sSeriesMin.ValueDataMembers.AddRange(new string[] { "Y" });
                sSeriesMin.View.Color = Color.Yellow;

                // The same scaling with the max speed. Example: speed 1.2 turns (10, 2) into
                // (14.4, 2.4).
                rScale = (float)pAssetRegInfo.PumpMaxSpeed;
                pLimitedPoints = m_pPumpCurvePoints.Select(p => new CurvePoint
                {
                    X = p.X * rScale * rScale,
                    Y = p.Y * rScale
                }).ToList();
                Series sSeriesMax = new Series("Max Speed", ViewType.ScatterLine);
                sSeriesMax.DataSource = pLimitedPoints;
                chart.Series.Add(sSeriesMax);
                sSeriesMax.ArgumentScaleType = ScaleType.Numerical;
                sSeriesMax.ArgumentDataMember = "X";
                sSeriesMax.ValueScaleType = ScaleType.Numerical;
                sSeriesMax.ValueDataMembers.AddRange(new string[] { "Y" });
                sSeriesMax.View.Color = Color.Orange;
            }
            else
            {
                // Only non-TYPE4 curves get the Min/Max markers. A null marker list binds no
                // points.
                Series sSeriesMinFlow = new Series("Min Flow", ViewType.Point);
                sSeriesMinFlow.DataSource = m_pMinFlowPoints;
                chart.Series.Add(sSeriesMinFlow);
                sSeriesMinFlow.ArgumentScaleType = ScaleType.Numerical;
                sSeriesMinFlow.ArgumentDataMember = "X";
                sSeriesMinFlow.ValueScaleType = ScaleType.Numerical;
                sSeriesMinFlow.ValueDataMembers.AddRange(new string[] { "Y" });
                sSeriesMinFlow.View.Color = Color.FromArgb(84, 141, 212);
                ((PointSeriesView)sSeriesMinFlow.View).PointMarkerOptions.Size = 14;
                sSeriesMinFlow.LabelsVisibility = DevExpress.Utils.DefaultBoolean.True;
                // Shows the TSPoint ID, "Min Flow" or "Max Flow", beside the marker.
                sSeriesMinFlow.Label.TextPattern = "{ID}";

                Series sSeriesMaxFlow = new Series("Max Flow", ViewType.Point);
                sSeriesMaxFlow.DataSource = m_pMaxFlowPoints;
                chart.Series.Add(sSeriesMaxFlow);
                sSeriesMaxFlow.ArgumentScaleType = ScaleType.Numerical;
                sSeriesMaxFlow.ArgumentDataMember = "X";
                sSeriesMaxFlow.ValueScaleType = ScaleType.Numerical;
                sSeriesMaxFlow.ValueDataMembers.AddRange(new string[] { "Y" });
                sSeriesMaxFlow.View.Color = Color.Blue;
                ((PointSeriesView)sSeriesMaxFlow.View).PointMarkerOptions.Size = 14;
                sSeriesMaxFlow.LabelsVisibility = DevExpress.Utils.DefaultBoolean.True;
                sSeriesMaxFlow.Label.TextPattern = "{ID}";
            }


            // Bound to the one-point list from GetDatapoints. An empty list simply shows no
            // current marker.
            Series sSeries = new Series("Current Time", ViewType.Point);
            sSeries.DataSource = pPoints;
            // Add series to the chart control.
            chart.Series.Add(sSeries);
            // Specify how the series' points should be interpreted. 
            sSeries.ArgumentScaleType = ScaleType.Numerical;
            sSeries.ArgumentDataMember = "X";
            sSeries.ValueScaleType = ScaleType.Numerical;
            sSeries.ValueDataMembers.AddRange(new string[] { "Y" });

            ((PointSeriesView)sSeries.View).PointMarkerOptions.Size = 16;
            sSeries.View.Color = Color.IndianRed;

            // Axis titles are applied after the series exist, for whichever curve type is loaded.
            XYDiagram pDiagram = (XYDiagram)chart.Diagram;
            pDiagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pDiagram.AxisX.Title.Alignment = StringAlignment.Center;
            pDiagram.AxisX.Title.Text = sAxisX;

            pDiagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pDiagram.AxisY.Title.Alignment = StringAlignment.Center;
            pDiagram.AxisY.Title.Text = sAxisY;
            // The flow axis always reaches zero. bSetRange pins it to the range from the options
            // dialog, and otherwise it scales automatically.
            pDiagram.AxisY.WholeRange.AlwaysShowZeroLevel = true;
            // No side margin on X, so the curve starts and ends at the plot edges.
            pDiagram.AxisX.WholeRange.SideMarginsValue = 0;
            // Only the X axis can be zoomed.
            pDiagram.EnableAxisXZooming = true;
            
            // Only GraphOptions passes true. Every other redraw puts the Y axis back on automatic
            // range.
            if (bSetRange == true)
            {
                pDiagram.AxisY.WholeRange.MaxValue = rMax;
                pDiagram.AxisY.WholeRange.MinValue = rMin;
            }
            else
            {
                pDiagram.AxisY.WholeRange.Auto = true;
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
            if (string.IsNullOrEmpty(m_sID)) return;
            Feature pFeature = await AssetModule.SelectAssetByID(3, m_sID, true, true);
            if (pFeature != null)
            {
                await DocWinProperty.Instance.ReadAssetData(3, m_sID, pFeature, Application.AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(0).LayerName);
            }
        }

        /// <summary>
        /// Greyed nodes mark the current scenario, which cannot be selected.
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
        /// The current scenario never triggers a redraw, even when its check state is set during
        /// tree building.
        /// </summary>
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
        /// The options dialog edits a snapshot of the chart. Cancel leaves the chart untouched. A
        /// full rebuild is needed only when the absolute-value flag or legend label field changed.
        /// Otherwise only the Y range is applied to the existing diagram.
        /// </summary>
        private void GraphOptions()
        {
            XYDiagram pXYDiagram = (XYDiagram)chart.Diagram;
            if (pXYDiagram == null)
                return;

            AssetRegInfo pAssetRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;

            // Read before the snapshot replaces m_pGraphOptions, so the comparison below sees the
            // old value.
            GraphLegendLabelField? originalLegendLabelField = m_pGraphOptions.LegendLabelField;
            // The snapshot reflects the chart as drawn now, merged with the stored options. The
            // dialog edits this copy.
            GraphOptionInfo options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions, true);
            frmAssetGraphOptions frmGraphOptions = new frmAssetGraphOptions();
            // A failed dialog setup leaves both the options and the chart untouched.
            if (!frmGraphOptions.Init(options, m_bAbsoluteValue, false))
                return;

            frmGraphOptions.ShowDialog(this);
            if (!frmGraphOptions.m_bOK)
                return;

            // The stored options become a copy of the edited snapshot, so later edits in another
            // dialog do not reach them.
            m_pGraphOptions = options.Copy();

            if (m_bAbsoluteValue != frmGraphOptions.m_bAbsoluteValue ||
                originalLegendLabelField != m_pGraphOptions.LegendLabelField)
            {
                m_bAbsoluteValue = frmGraphOptions.m_bAbsoluteValue;
                // The rebuild passes the dialog's Y range, so the fixed range survives the redraw.
                RefreshChart(true, options.Max, options.Min);
            }
            else
            {
                // Without a rebuild, the range is applied to the existing diagram directly.
                pXYDiagram.AxisY.WholeRange.MaxValue = options.Max;
                pXYDiagram.AxisY.WholeRange.MinValue = options.Min;
            }

            // The X range is applied only when it is a real interval. 0 and 0 leaves the X axis on
            // automatic.
            if (options.MaxX > options.MinX)
            {
                pXYDiagram.AxisX.WholeRange.MaxValue = options.MaxX;
                pXYDiagram.AxisX.WholeRange.MinValue = options.MinX;
            }
        }
        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            // Any other mouse button is ignored. A right-button release opens the options dialog.
            if (e.Button != MouseButtons.Right) return;

            GraphOptions();
        }

        private void SetMaxMinRange(double rMax, double rMin)
        {
            // The diagram is cast from the chart. The range is applied only when that cast yields
            // a diagram.
            XYDiagram pXYDiagram = (XYDiagram)chart.Diagram;
            if (pXYDiagram != null)
            {
                pXYDiagram.AxisY.WholeRange.MaxValue = rMax;
                pXYDiagram.AxisY.WholeRange.MinValue = rMin;
                // Removes the side margin so the Y axis ends exactly at the given limits.
                pXYDiagram.AxisY.WholeRange.SideMarginsValue = 0;
            }
        }

        private void btnReport_Click(object sender, EventArgs e)
        {
            // Nothing is reported before a successful load.
            if (m_pOutput == null || m_pOutput.Count < 1)
                return;

            string sAxisX = "X";
            string sAxisY = "X";
            string sFlowUnit = "(" + m_nFlowUnit.ToString().ToLower() + ")";
            bool bUS = m_nFlowUnit <= SWMMFlowUnit.MGD;
            if (m_nPumpCurveType == PumpCurveType.TYPE0)
            {
                sAxisX = "Volume " + (bUS ? "(ft3)" : "(m3)");
                sAxisY = "Flow " + sFlowUnit;
            }
            else if (m_nPumpCurveType == PumpCurveType.TYPE1)
            {
                sAxisX = "Depth " + (bUS ? "(ft)" : "(m)");
                sAxisY = "Flow " + sFlowUnit;
            }
            else if (m_nPumpCurveType == PumpCurveType.TYPE2)
            {
                sAxisX = "Head " + (bUS ? "(ft)" : "(m)");
                sAxisY = "Flow " + sFlowUnit;
            }
            else if (m_nPumpCurveType == PumpCurveType.TYPE3)
            {
                sAxisX = "Depth " + (bUS ? "(ft)" : "(m)");
                sAxisY = "Flow " + sFlowUnit;
            }
            else if (m_nPumpCurveType == PumpCurveType.TYPE4)
            {
                sAxisX = "Head " + (bUS ? "(ft)" : "(m)");
                sAxisY = "Flow " + sFlowUnit;
            }

            string sScenario = Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            // An empty active scenario means Base.
            if (String.IsNullOrEmpty(sScenario)) sScenario = "Base";

            // All three values and m_nStartTime are filled by reference. A false return shows the
            // reader's error text and builds no report.
            long nReportStep = 0;
            long nTotalDuration = 0;
            string sError = "";
            // The time info is read for the active scenario, with "Base" standing in for an empty
            // name.
            if (AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref m_nStartTime, ref nTotalDuration, ref nReportStep, ref sError, true) == false)
            {
                Application.ServiceModule.ShowMsg(sError, MessageCategory.Error);
                return;
            }

            try
            {
                List<TSDataInfo> pList = new List<TSDataInfo>();
                // Dividing by 86400, the seconds in a day, turns nTotalDuration into days.
                double dblMin = nTotalDuration / 86400.00;
                string s = "";

                if (m_pOutput != null && m_pOutput.Count > 0)
                {
                    // Only the first entry is checked for "X". Each row is read by both keys.
                    if (m_pOutput[0].ContainsKey("X"))
                    {
                        for (int nStep = 0; nStep < m_pOutput.Count; nStep++)
                        {
                            // Example: a start of 100.0 and nTotalDuration 7200 give an offset of
                            // 0.083333, so step 0 is 100.083333 and step 1 is 100.166667.
                            double timeDays = m_nStartTime + dblMin * (nStep + 1);
                            s = SWMMModelInfo.GetSWMMTime(timeDays);
                            TSDataInfo pInfo = new TSDataInfo();
                            pInfo.ID = s;
                            pInfo.Field1 = m_pOutput[nStep]["X"];
                            pInfo.Field2 = m_pOutput[nStep]["Y"];
                            pList.Add(pInfo);
                        }
                    }
                }

                int nFieldCount = 0;
                // Twenty-one field slots. Only the first three, Time, X and Y, are shown.
                FieldDisplayInfo[] TS = new FieldDisplayInfo[21];
                for (int i = 0; i < 21; i++)
                {
                    TS[i] = new FieldDisplayInfo();
                    TS[i].Visible = false;
                }

                // Column 0 holds the formatted time from TSDataInfo.ID. Columns 1 and 2 reuse the
                // chart's axis titles.
                TS[0].Visible = true;
                TS[0].Caption = "Time";
                TS[1].Visible = true;
                TS[1].Caption = sAxisX;
                TS[2].Visible = true;
                TS[2].Caption = sAxisY;

                // The report form receives the row list and the field layout. Init returning false
                // cancels without a message.
                CyneTra.AssetModule.Report.frmGraphDataReport frm = new CyneTra.AssetModule.Report.frmGraphDataReport();

                if (frm.Init("Report - Time Series - Pump - " + m_sID, pList, TS) == false)
                    return;

                // Shown modally, so the graph window waits until the report is closed.
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        private void btnGraphOptions_Click(object sender, EventArgs e)
        {
            GraphOptions();
        }

        /// <summary>
        /// The same pump and non-pump assets are ignored. The reload keeps the scenario tree and
        /// the current options, because no GraphInfo is passed.
        /// </summary>
        private void AfterAssetSelected(int nAssetType, string sAssetID)
        {
            string sAssetIDTemp = sAssetID;
            if (String.IsNullOrEmpty(sAssetIDTemp)) return;
            if ((sAssetIDTemp == m_sID) || (nAssetType != (int)SewerAssetType.SWMM_PUMP))
                return;

            SWMMModelInfo pSWMMModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null) return;

            // The ID is looked up in the current model. A null result makes InitCore return false
            // without redrawing.
            object pAsset = pSWMMModelInfo.GetModelElmInfo((SewerAssetType)nAssetType, sAssetID);

            // No GraphInfo, so saved options, speed range and scenario ticks are not reapplied,
            // and the tree is not rebuilt.
            Init(pAsset, false);
        }
        /// <summary>
        /// Only one graph may run map selection at a time. If another holds the coordinator, that
        /// graph is brought forward instead. The window may be closed while awaiting, hence the
        /// IsDisposed check. The coordinator is released on every path.
        /// </summary>
        private async void btnSelect_Click(object sender, EventArgs e)
        {
            GraphSelectionCoordinator coordinator = GraphWorkspaceService.SelectionCoordinator;
            if (!coordinator.TryAcquire(this))
            {
                if (coordinator.Owner != null)
                    GraphWorkspaceService.ActivateGraph(coordinator.Owner);

                return;
            }

            Application.ServiceModule.ShowMsg("Please select an asset on the map. Press Esc to cancel.", MessageCategory.Error);
            try
            {
                // The workspace is hidden while the user picks on the map. A null or blank result
                // means the pick was cancelled.
                string? selectedAssetId = await GraphWorkspaceService.SelectAssetWithWorkspaceHiddenAsync(this, AssetIDType.ID_SWMM_PUMP);
                // The window may have closed during the await. In that case the result is dropped
                // instead of reloading a disposed form.
                if (!IsDisposed && !String.IsNullOrWhiteSpace(selectedAssetId))
                {
                    AfterAssetSelected((int)SewerAssetType.SWMM_PUMP, selectedAssetId);
                    Application.ServiceModule.ShowMsg(
                        GraphWorkspaceService.GetAssetSelectedMessage((int)SewerAssetType.SWMM_PUMP, selectedAssetId),
                        MessageCategory.Error);
                }
            }
            finally
            {
                // Released even if the reload throws, so another graph can start a selection
                // later.
                coordinator.Release(this);
            }
        }

        private void frmAssetGraph_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Shares the once-only close logic with the workspace closing hook.
            ApplyWorkspaceCloseState();
        }

        /// <summary>
        /// Guards ApplyWorkspaceCloseState so its body runs once per window.
        /// </summary>
        private bool m_workspaceCloseApplied = false;

        /// <summary>
        /// FormClosing and the workspace closing hook both arrive here. The flag makes the second
        /// call a no-op. Setting m_bStop ends any playback loop still pumping messages.
        /// </summary>
        private void ApplyWorkspaceCloseState()
        {
            if (m_workspaceCloseApplied)
                return;

            m_workspaceCloseApplied = true;
            m_bStop = true;
            // Ends a map selection this window started. The release in btnSelect_Click's finally
            // block then follows.
            GraphWorkspaceService.SelectionCoordinator.CancelIfOwner(this);
            AssetRegInfo assetRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo != null)
            {
                // The scatter choice becomes the shared default that the next pump window starts
                // from.
                assetRegInfo.PumpScatterPlot = chkScatterPlot.Checked;
            }

            // The project is marked dirty only when a speed range was applied in this window.
            if (m_bDirty)
                ApplyPumpEditsToHost();
        }

        /// <summary>
        /// NoInlining keeps this body, and the ArcGIS Desktop types it uses, out of the caller's
        /// JIT compilation. They are resolved only when edits are pending.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ApplyPumpEditsToHost()
        {
            // Marks the ArcGIS Pro project as changed, so the new speed range is saved with it.
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
            if (DocWinProperty.Instance != null)
            {
                // The properties pane, if open, reloads its twin data.
                DocWinProperty.Instance.RefreshTwinData();
            }
        }

        /// <summary>
        /// Saved graphs match by name, ignoring case. An existing entry with that name is replaced.
        /// The data pane is told only after the save succeeds: it gets an added item for a new
        /// name, or a refresh for a replaced one.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            GraphInfo pGraphInfo = this.CaptureWorkspaceGraphInfo();
            // The chart layout from the designer is stored alongside the graph settings.
            pGraphInfo.ChartLayout = ChartDesignerLayoutManager.CaptureLayout(chart);

            frmCreateSavedGraph pfrm = new frmCreateSavedGraph();
            // The naming dialog is shown only when it accepts this GraphInfo.
            if (pfrm.Init(pGraphInfo))
            {
                pfrm.ShowDialog();
                if (pfrm.m_bOK == false) return;
                // A blank name after the dialog ends without saving.
                if (string.IsNullOrEmpty(pGraphInfo.Name)) return;

                List<GraphInfo> pGraphInfos = Application.AssetService.GetInstance().GetGraphInfos();

                if (pGraphInfos == null)
                    pGraphInfos = new List<GraphInfo>();

                // Example: "Pump A" replaces an existing "PUMP a" entry rather than adding a
                // second one.
                int nIndex = pGraphInfos.FindIndex(item => item.Name.ToUpper() == pGraphInfo.Name.ToUpper());
                bool bNew = true;
                if (nIndex >= 0)
                {
                    pGraphInfos[nIndex] = pGraphInfo;
                    bNew = false;
                }
                else
                    pGraphInfos.Add(pGraphInfo);

                // The whole list is written back, not just this entry.
                if (Application.AssetService.GetInstance().SaveGraphInfoToDB(pGraphInfos) == true)
                {
                    if (DocWinData.Instance != null)
                    {
                        // A new graph is added to the data pane. A replaced one refreshes the
                        // pane's items.
                        if (bNew)
                            DocWinData.Instance.AddGraphItem(pGraphInfo);
                        else
                            DocWinData.Instance.UpdateGraphItems();
                    }
                }
            }
        }

        private void frmAssetGraph_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Clicking a legend entry of a 2D chart opens the designer.
        /// </summary>
        private void chart_MouseClick(object sender, MouseEventArgs e)
        {
            if (chart.Diagram == null) return;
            // 3D diagrams are ignored. Only a click on a legend entry that belongs to a series
            // continues.
            if (chart.Diagram.GetType() == typeof(XYDiagram3D)) return;

            // Hit testing depends on RuntimeHitTesting, which InitializeComponent enables.
            ChartHitInfo hit = chart.CalcHitInfo(e.X, e.Y);
            if (hit == null) return;
            if (hit.InLegend == false) return;

            SeriesBase series = hit.Series;
            if (series == null) return;

            // Opens the same designer as the toolbar button.
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        private void btnGraphStyle_Click(object sender, EventArgs e)
        {
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            // The bitmap has the chart's current pixel size.
            using (Bitmap bmp = new Bitmap(chart.Width, chart.Height))
            {
                chart.DrawToBitmap(bmp, new Rectangle(0, 0, chart.Width, chart.Height));
                // The image goes on the clipboard before the using block disposes the bitmap.
                Clipboard.SetImage(bmp);
            }
        }

        /// <summary>
        /// Playback runs on the UI thread. Each step sleeps 200 ms, then moves the combo, which
        /// redraws through cmbTime_SelectedIndexChanged. DoEvents lets Stop, closing or a workspace
        /// refresh set m_bStop between steps. 50 steps take about 10 s. m_bStop is cleared first,
        /// so an earlier Stop does not end a new run. Any exception ends playback silently.
        /// </summary>
        private void btnAutoBackward_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                if (cmbTime.Items.Count < 1)
                    return;
                // At the first entry, or with no selection, nothing happens.
                if (!(cmbTime.SelectedIndex <= 0))
                {
                    while (cmbTime.SelectedIndex > 0)
                    {
                        if (m_bStop == true)
                        {
                            break;
                        }
                        // The UI thread blocks during the pause, so the window reacts only at the
                        // DoEvents call.
                        System.Threading.Thread.Sleep(200);
                        // Each decrement raises SelectedIndexChanged, which redraws for that step.
                        cmbTime.SelectedIndex--;
                        // Clicks queued during the step, including Stop, are handled here before
                        // the next pass checks m_bStop.
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
            }
            catch
            {
            }
        }

        private void btnBackward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1)
                return;
            // Already at the first entry, the button does nothing, with no wrap to the end.
            if (!(cmbTime.SelectedIndex <= 0))
                cmbTime.SelectedIndex--;
        }

        private void btnForward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1)
                return;
            // Already at the last entry, the button does nothing, with no wrap to the start.
            if (!(cmbTime.SelectedIndex >= cmbTime.Items.Count - 1))
                cmbTime.SelectedIndex++;
        }

        private void btnAutoForward_Click(object sender, EventArgs e)
        {
            // Reset before the try block, so an earlier Stop does not end this run.
            m_bStop = false;

            try
            {
                if (cmbTime.Items.Count < 1)
                    return;
                // At the last entry nothing plays. Each pass then advances one step, 200 ms apart,
                // as in the backward loop.
                if (!(cmbTime.SelectedIndex >= cmbTime.Items.Count - 1))
                {
                    while (cmbTime.SelectedIndex < cmbTime.Items.Count - 1)
                    {
                        if (m_bStop == true)
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(200);
                        cmbTime.SelectedIndex++;
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
            }
            catch
            {
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // Takes effect at the next loop check, after the running step's redraw.
            m_bStop = true;
        }

        /// <summary>
        /// Changes made during InitCore are ignored, because InitCore draws once itself. With fewer
        /// than two entries there is nothing to step through, so the active step is left alone.
        /// </summary>
        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit)
                return;
            // With one entry there is only one step, so the handler leaves the active step alone.
            if (cmbTime.Items.Count < 2)
                return;
            if (cmbTime.SelectedIndex < 0)
                return;
            // The combo index is used directly as the index into m_pOutput.
            m_nActiveTimeStep = cmbTime.SelectedIndex;
            RefreshChart();
            // RefreshChart has already raised the event once. This second raise comes after the
            // new step is stored.
            WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The speed range group applies only to TYPE4, matching the speed curves drawn in
        /// RefreshChart.
        /// </summary>
        private void CheckOpRangeStatus()
        {
            if (m_nPumpCurveType != PumpCurveType.TYPE4)
            {
                // For all other curve types the group is hidden, since markers replace speed
                // curves there.
                groupPumpSpeed.Visible = false;
            }
            else
            {
                groupPumpSpeed.Visible = true;
            }
        }

        private void chkPreferredRange_CheckedChanged(object sender, EventArgs e)
        {
            // Re-evaluates the group's visibility, then redraws.
            CheckOpRangeStatus();
            RefreshChart();
        }

        private void chkAllowableRange_CheckedChanged(object sender, EventArgs e)
        {
            // Same as chkPreferredRange_CheckedChanged: visibility first, then a redraw.
            CheckOpRangeStatus();
            RefreshChart();
        }

        /// <summary>
        /// Max must be strictly above min, so 1.0 and 1.0 is rejected. On rejection both boxes
        /// revert to the stored AssetRegInfo values. A valid range is stored globally and flags the
        /// window dirty, so closing marks the project dirty.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            AssetRegInfo pAssetRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;

            // Both boxes are parsed with 0 as the second argument to Str2Dbl. Example: 0.8 and 1.2
            // pass and redraw the speed curves.
            double pMinValue = StringHandling.Str2Dbl(txtMin.Text, 0);
            double pMaxValue = StringHandling.Str2Dbl(txtMax.Text, 0);
            // Equal or reversed values are rejected before anything is stored.
            if (pMaxValue <= pMinValue)
            {
                MessageBox.Show(this, "Invalid pump operation range.", "Pump Operations");
                txtMin.Text = pAssetRegInfo.PumpMinSpeed.ToString();
                txtMax.Text = pAssetRegInfo.PumpMaxSpeed.ToString();
                return;
            }

            // The range is written to the shared settings, which RefreshChart reads for the speed
            // curves.
            pAssetRegInfo.PumpMinSpeed = pMinValue;
            pAssetRegInfo.PumpMaxSpeed = pMaxValue;
            m_bDirty = true;

            RefreshChart();
        }

        private void chkScatterPlot_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        protected override void Dispose(bool disposing)
        {
            // Releases designer-created components, then the form's own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the controls, wires every event handler and docks the chart to fill the space
        /// beside the left panel and under the toolbar.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(frmSWMMPumpOperations));
            toolStrip1 = new ClickThroughToolStrip();
            btnZoom = new ToolStripButton();
            btnMap = new ToolStripButton();
            toolStripSeparator2 = new ToolStripSeparator();
            btnOptions = new ToolStripButton();
            panel1 = new Panel();
            panel3 = new Panel();
            chkScatterPlot = new CheckBox();
            txtCurveType = new TextBox();
            label2 = new Label();
            txtCurveID = new TextBox();
            label1 = new Label();
            groupPumpSpeed = new GroupBox();
            btnAllowable = new Button();
            txtMax = new TextBox();
            lblAllowableMax = new Label();
            txtMin = new TextBox();
            lblAllowableMin = new Label();
            lblScenario = new Label();
            chkShowZero = new CheckBox();
            panelScenario = new Panel();
            treeScenario = new TreeView();
            chart = new ChartControl();
            toolStrip2 = new ClickThroughToolStrip();
            btnSelect = new ToolStripButton();
            toolStripSeparator1 = new ToolStripSeparator();
            btnReport = new ToolStripButton();
            btnSave = new ToolStripButton();
            btnCopy = new ToolStripButton();
            btnDesigner = new ToolStripButton();
            toolStripSeparator3 = new ToolStripSeparator();
            btnAutoBackward = new ToolStripButton();
            btnBackward = new ToolStripButton();
            lblTime = new ToolStripLabel();
            cmbTime = new ToolStripComboBox();
            btnForward = new ToolStripButton();
            btnAutoForward = new ToolStripButton();
            btnStop = new ToolStripButton();
            toolStrip1.SuspendLayout();
            panel1.SuspendLayout();
            panel3.SuspendLayout();
            groupPumpSpeed.SuspendLayout();
            panelScenario.SuspendLayout();
            chart.BeginInit();
            toolStrip2.SuspendLayout();
            SuspendLayout();
            // 
            // toolStrip1
            // 
            toolStrip1.ImageScalingSize = new Size(20, 20);
            toolStrip1.Items.AddRange(new ToolStripItem[] { btnZoom, btnMap, toolStripSeparator2, btnOptions });
            toolStrip1.Location = new Point(10, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new Size(852, 27);
            toolStrip1.TabIndex = 20;
            toolStrip1.Text = "toolStrip1";
            toolStrip1.Visible = false;
            // 
            // btnZoom
            // 
            btnZoom.Image = ((Image)(componentResourceManager.GetObject("btnZoom.Image")));
            btnZoom.ImageTransparentColor = Color.Magenta;
            btnZoom.Name = "btnZoom";
            btnZoom.Size = new Size(73, 24);
            btnZoom.Text = "Zoom";
            btnZoom.Click += btnZoom_Click;
            // 
            // btnMap
            // 
            btnMap.Image = ((Image)(componentResourceManager.GetObject("btnMap.Image")));
            btnMap.ImageTransparentColor = Color.Magenta;
            btnMap.Name = "btnMap";
            btnMap.Size = new Size(108, 24);
            btnMap.Text = "Color Code";
            btnMap.Click += btnMap_Click;
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new Size(6, 27);
            // 
            // btnOptions
            // 
            btnOptions.Image = ((Image)(componentResourceManager.GetObject("btnOptions.Image")));
            btnOptions.ImageTransparentColor = Color.Magenta;
            btnOptions.Name = "btnOptions";
            btnOptions.Size = new Size(85, 24);
            btnOptions.Text = "Options";
            btnOptions.Click += btnOptions_Click;
            // 
            // panel1
            // 
            panel1.Controls.Add(panel3);
            panel1.Controls.Add(panelScenario);
            panel1.Dock = DockStyle.Left;
            panel1.Location = new Point(10, 28);
            panel1.Margin = new Padding(3, 4, 3, 4);
            panel1.Name = "panel1";
            panel1.Size = new Size(242, 487);
            panel1.TabIndex = 21;
            // 
            // panel3
            // 
            panel3.Controls.Add(chkScatterPlot);
            panel3.Controls.Add(txtCurveType);
            panel3.Controls.Add(label2);
            panel3.Controls.Add(txtCurveID);
            panel3.Controls.Add(label1);
            panel3.Controls.Add(groupPumpSpeed);
            panel3.Controls.Add(lblScenario);
            panel3.Controls.Add(chkShowZero);
            panel3.Dock = DockStyle.Top;
            panel3.Location = new Point(0, 0);
            panel3.Margin = new Padding(3, 4, 3, 4);
            panel3.Name = "panel3";
            panel3.Size = new Size(242, 389);
            panel3.TabIndex = 4;
            // 
            // chkScatterPlot
            // 
            chkScatterPlot.AutoSize = true;
            chkScatterPlot.Location = new Point(13, 117);
            chkScatterPlot.Name = "chkScatterPlot";
            chkScatterPlot.Size = new Size(108, 24);
            chkScatterPlot.TabIndex = 31;
            chkScatterPlot.Text = "Scatter plot";
            chkScatterPlot.UseVisualStyleBackColor = true;
            chkScatterPlot.CheckedChanged += chkScatterPlot_CheckedChanged;
            // 
            // txtCurveType
            // 
            txtCurveType.Location = new Point(72, 74);
            txtCurveType.Name = "txtCurveType";
            txtCurveType.ReadOnly = true;
            txtCurveType.Size = new Size(143, 27);
            txtCurveType.TabIndex = 30;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(13, 77);
            label2.Name = "label2";
            label2.Size = new Size(43, 20);
            label2.TabIndex = 29;
            label2.Text = "Type:";
            // 
            // txtCurveID
            // 
            txtCurveID.Location = new Point(13, 41);
            txtCurveID.Name = "txtCurveID";
            txtCurveID.ReadOnly = true;
            txtCurveID.Size = new Size(202, 27);
            txtCurveID.TabIndex = 28;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(13, 13);
            label1.Name = "label1";
            label1.Size = new Size(89, 20);
            label1.TabIndex = 27;
            label1.Text = "Pump curve:";
            // 
            // groupPumpSpeed
            // 
            groupPumpSpeed.Controls.Add(btnAllowable);
            groupPumpSpeed.Controls.Add(txtMax);
            groupPumpSpeed.Controls.Add(lblAllowableMax);
            groupPumpSpeed.Controls.Add(txtMin);
            groupPumpSpeed.Controls.Add(lblAllowableMin);
            groupPumpSpeed.Location = new Point(6, 156);
            groupPumpSpeed.Name = "groupPumpSpeed";
            groupPumpSpeed.Size = new Size(226, 137);
            groupPumpSpeed.TabIndex = 26;
            groupPumpSpeed.TabStop = false;
            groupPumpSpeed.Text = "Pump Relative Speed Range";
            // 
            // btnAllowable
            // 
            btnAllowable.Location = new Point(106, 96);
            btnAllowable.Name = "btnAllowable";
            btnAllowable.Size = new Size(102, 29);
            btnAllowable.TabIndex = 5;
            btnAllowable.Text = "Apply";
            btnAllowable.UseVisualStyleBackColor = true;
            btnAllowable.Click += btnApply_Click;
            // 
            // txtMax
            // 
            txtMax.Location = new Point(106, 61);
            txtMax.Name = "txtMax";
            txtMax.Size = new Size(102, 27);
            txtMax.TabIndex = 4;
            // 
            // lblAllowableMax
            // 
            lblAllowableMax.AutoSize = true;
            lblAllowableMax.Location = new Point(6, 60);
            lblAllowableMax.Name = "lblAllowableMax";
            lblAllowableMax.Size = new Size(78, 20);
            lblAllowableMax.TabIndex = 3;
            lblAllowableMax.Text = "Maximum:";
            // 
            // txtMin
            // 
            txtMin.Location = new Point(106, 28);
            txtMin.Name = "txtMin";
            txtMin.Size = new Size(102, 27);
            txtMin.TabIndex = 2;
            // 
            // lblAllowableMin
            // 
            lblAllowableMin.AutoSize = true;
            lblAllowableMin.Location = new Point(6, 27);
            lblAllowableMin.Name = "lblAllowableMin";
            lblAllowableMin.Size = new Size(75, 20);
            lblAllowableMin.TabIndex = 1;
            lblAllowableMin.Text = "Minimum:";
            // 
            // lblScenario
            // 
            lblScenario.AutoSize = true;
            lblScenario.Location = new Point(10, 354);
            lblScenario.Name = "lblScenario";
            lblScenario.Size = new Size(75, 20);
            lblScenario.TabIndex = 24;
            lblScenario.Text = "Scenarios:";
            lblScenario.Visible = false;
            // 
            // chkShowZero
            // 
            chkShowZero.AutoSize = true;
            chkShowZero.Location = new Point(7, 317);
            chkShowZero.Name = "chkShowZero";
            chkShowZero.Size = new Size(197, 24);
            chkShowZero.TabIndex = 7;
            chkShowZero.Text = "Show zero level on Y axis";
            chkShowZero.UseVisualStyleBackColor = true;
            chkShowZero.Visible = false;
            chkShowZero.CheckedChanged += chkShowZero_CheckedChanged;
            // 
            // panelScenario
            // 
            panelScenario.Controls.Add(treeScenario);
            panelScenario.Dock = DockStyle.Fill;
            panelScenario.Location = new Point(0, 0);
            panelScenario.Margin = new Padding(3, 4, 3, 4);
            panelScenario.Name = "panelScenario";
            panelScenario.Padding = new Padding(10, 0, 10, 0);
            panelScenario.Size = new Size(242, 487);
            panelScenario.TabIndex = 5;
            panelScenario.Visible = false;
            // 
            // treeScenario
            // 
            treeScenario.Dock = DockStyle.Fill;
            treeScenario.Location = new Point(10, 0);
            treeScenario.Margin = new Padding(3, 4, 3, 4);
            treeScenario.Name = "treeScenario";
            treeScenario.Size = new Size(222, 487);
            treeScenario.TabIndex = 0;
            treeScenario.BeforeCheck += treeScenario_BeforeCheck;
            treeScenario.AfterCheck += treeScenario_AfterCheck;
            treeScenario.BeforeSelect += treeScenario_BeforeSelect;
            // 
            // chart
            // 
            chart.Dock = DockStyle.Fill;
            // 
            // chart.Legend
            // 
            chart.Legend.Name = "Default Legend";
            chart.Location = new Point(252, 28);
            chart.Margin = new Padding(4, 5, 4, 5);
            chart.Name = "chart";
            chart.RuntimeHitTesting = true;
            chart.SeriesSerializable = new Series[0];
            chart.Size = new Size(748, 487);
            chart.TabIndex = 29;
            chart.CustomDrawSeriesPoint += chartResults_CustomDrawSeriesPoint;
            chart.MouseClick += chart_MouseClick;
            chart.MouseUp += chart_MouseUp;
            // 
            // toolStrip2
            // 
            toolStrip2.ImageScalingSize = new Size(20, 20);
            toolStrip2.Items.AddRange(new ToolStripItem[] { btnSelect, toolStripSeparator1, btnReport, btnSave, btnCopy, btnDesigner, toolStripSeparator3, btnAutoBackward, btnBackward, lblTime, cmbTime, btnForward, btnAutoForward, btnStop });
            toolStrip2.Location = new Point(10, 0);
            toolStrip2.Name = "toolStrip2";
            toolStrip2.Size = new Size(990, 28);
            toolStrip2.TabIndex = 30;
            toolStrip2.Text = "toolStrip2";
            // 
            // btnSelect
            // 
            btnSelect.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnSelect.Image = ((Image)(componentResourceManager.GetObject("btnSelect.Image")));
            btnSelect.ImageTransparentColor = Color.Magenta;
            btnSelect.Name = "btnSelect";
            btnSelect.Size = new Size(29, 25);
            btnSelect.Text = "Select";
            btnSelect.Click += btnSelect_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(6, 28);
            // 
            // btnReport
            // 
            btnReport.Image = ((Image)(componentResourceManager.GetObject("btnReport.Image")));
            btnReport.ImageTransparentColor = Color.Magenta;
            btnReport.Name = "btnReport";
            btnReport.Size = new Size(78, 25);
            btnReport.Text = "Report";
            btnReport.Click += btnReport_Click;
            // 
            // btnSave
            // 
            btnSave.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnSave.Image = ((Image)(componentResourceManager.GetObject("btnSave.Image")));
            btnSave.ImageTransparentColor = Color.Magenta;
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(29, 25);
            btnSave.Text = "Save";
            btnSave.Click += btnSave_Click;
            // 
            // btnCopy
            // 
            btnCopy.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnCopy.Image = ((Image)(componentResourceManager.GetObject("btnCopy.Image")));
            btnCopy.ImageTransparentColor = Color.Magenta;
            btnCopy.Name = "btnCopy";
            btnCopy.Size = new Size(29, 25);
            btnCopy.Text = "Copy";
            btnCopy.Click += btnCopy_Click;
            // 
            // btnDesigner
            // 
            btnDesigner.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnDesigner.Image = ((Image)(componentResourceManager.GetObject("btnDesigner.Image")));
            btnDesigner.ImageTransparentColor = Color.Magenta;
            btnDesigner.Name = "btnDesigner";
            btnDesigner.Size = new Size(29, 25);
            btnDesigner.Text = "Designer";
            btnDesigner.ToolTipText = "Change graph style";
            btnDesigner.Click += btnGraphStyle_Click;
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new Size(6, 28);
            // 
            // btnAutoBackward
            // 
            btnAutoBackward.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnAutoBackward.Image = ((Image)(componentResourceManager.GetObject("btnAutoBackward.Image")));
            btnAutoBackward.ImageTransparentColor = Color.Magenta;
            btnAutoBackward.Name = "btnAutoBackward";
            btnAutoBackward.Size = new Size(29, 25);
            btnAutoBackward.Text = "Auto Backward";
            btnAutoBackward.ToolTipText = "Auto Backward";
            btnAutoBackward.Click += btnAutoBackward_Click;
            // 
            // btnBackward
            // 
            btnBackward.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnBackward.Image = ((Image)(componentResourceManager.GetObject("btnBackward.Image")));
            btnBackward.ImageTransparentColor = Color.Magenta;
            btnBackward.Name = "btnBackward";
            btnBackward.RightToLeftAutoMirrorImage = true;
            btnBackward.Size = new Size(29, 25);
            btnBackward.Text = "Move Backward";
            btnBackward.Click += btnBackward_Click;
            // 
            // lblTime
            // 
            lblTime.Name = "lblTime";
            lblTime.Size = new Size(45, 25);
            lblTime.Text = "Time:";
            // 
            // cmbTime
            // 
            cmbTime.Name = "cmbTime";
            cmbTime.Size = new Size(180, 28);
            cmbTime.SelectedIndexChanged += cmbTime_SelectedIndexChanged;
            // 
            // btnForward
            // 
            btnForward.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnForward.Image = ((Image)(componentResourceManager.GetObject("btnForward.Image")));
            btnForward.ImageTransparentColor = Color.Magenta;
            btnForward.Name = "btnForward";
            btnForward.Size = new Size(29, 25);
            btnForward.Text = "Move Forward";
            btnForward.Click += btnForward_Click;
            // 
            // btnAutoForward
            // 
            btnAutoForward.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnAutoForward.Image = ((Image)(componentResourceManager.GetObject("btnAutoForward.Image")));
            btnAutoForward.ImageTransparentColor = Color.Magenta;
            btnAutoForward.Name = "btnAutoForward";
            btnAutoForward.Size = new Size(29, 25);
            btnAutoForward.Text = "Auto Forward";
            btnAutoForward.Click += btnAutoForward_Click;
            // 
            // btnStop
            // 
            btnStop.Image = ((Image)(componentResourceManager.GetObject("btnStop.Image")));
            btnStop.ImageTransparentColor = Color.Magenta;
            btnStop.Name = "btnStop";
            btnStop.Size = new Size(64, 25);
            btnStop.Text = "Stop";
            btnStop.Click += btnStop_Click;
            // 
            // frmSWMMPumpOperations
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1010, 527);
            Controls.Add(chart);
            Controls.Add(panel1);
            Controls.Add(toolStrip2);
            Controls.Add(toolStrip1);
            Icon = ((Icon)(componentResourceManager.GetObject("$this.Icon")));
            Margin = new Padding(3, 4, 3, 4);
            Name = "frmSWMMPumpOperations";
            Padding = new Padding(10, 0, 10, 12);
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Graph";
            FormClosing += frmAssetGraph_FormClosing;
            KeyDown += frmAssetGraph_KeyDown;
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            panel1.ResumeLayout(false);
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            groupPumpSpeed.ResumeLayout(false);
            groupPumpSpeed.PerformLayout();
            panelScenario.ResumeLayout(false);
            chart.EndInit();
            toolStrip2.ResumeLayout(false);
            toolStrip2.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Raised on load, on every redraw and on time changes, so the host re-reads the caption
        /// and tooltip.
        /// </summary>
        public event EventHandler? WorkspacePresentationChanged;

        /// <summary>
        /// The workspace hosts this form itself.
        /// </summary>
        Form IGraphWorkspaceDocument.WorkspaceForm => this;

        /// <summary>
        /// Joins the pump title and the selected time with an em dash, skipping blanks. With no
        /// time selected it is just "Pump Operations - " plus the ID.
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabCaption => String.Join(" — ",
            new[]
            {
                String.IsNullOrWhiteSpace(m_sID) ? "Pump Operations" : "Pump Operations - " + m_sID,
                cmbTime.Text
            }.Where(value => !String.IsNullOrWhiteSpace(value)));

        /// <summary>
        /// The tooltip is the tab caption plus " — " and the description, which is added only when
        /// it is not blank.
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabTooltip =>
            ((IGraphWorkspaceDocument)this).WorkspaceTabCaption +
            (String.IsNullOrWhiteSpace(m_sDescription) ? "" : " — " + m_sDescription);

        /// <summary>
        /// Hides the side panel and toolbar when the workspace shows its own controls.
        /// </summary>
        void IGraphWorkspaceDocument.SetWorkspaceControlsVisible(bool visible)
        {
            // Only the left panel and the main toolbar are toggled. A layout pass then lets the
            // chart take the freed space.
            panel1.Visible = visible;
            toolStrip2.Visible = visible;
            PerformLayout();
        }

        /// <summary>
        /// Gives the form keyboard focus when its tab becomes active.
        /// </summary>
        void IGraphWorkspaceDocument.OnWorkspaceActivated() => Focus();

        /// <summary>
        /// Out-of-range steps are ignored. Setting the index the combo already has raises no
        /// SelectedIndexChanged, so the handler is called directly to keep the redraw and caption
        /// update.
        /// </summary>
        void IGraphWorkspaceTimeStepAware.SetWorkspaceTimeStep(int timeStep)
        {
            // Steps outside the combo's entries are ignored rather than clamped.
            if (timeStep < 0 || timeStep >= cmbTime.Items.Count) return;
            if (cmbTime.SelectedIndex != timeStep)
            {
                cmbTime.SelectedIndex = timeStep;
            }
            else cmbTime_SelectedIndexChanged(cmbTime, EventArgs.Empty);
        }

        /// <summary>
        /// Shares the once-only close logic with FormClosing.
        /// </summary>
        void IGraphWorkspaceDocument.OnWorkspaceClosing() => ApplyWorkspaceCloseState();

        /// <summary>
        /// The current state is captured before the chart and output are cleared. The speed range,
        /// scenarios and options then survive the reload. m_bStop halts playback first. On failure
        /// this throws and leaves the chart empty. The work is synchronous, so a completed task is
        /// returned.
        /// </summary>
        Task IGraphWorkspaceDocument.RefreshWorkspaceDataAsync()
        {
            // Stops any running playback before the data is replaced.
            m_bStop = true;
            // Because the captured speeds come from the text boxes, the reload writes any
            // unapplied edits into AssetRegInfo.
            GraphInfo graphInfo = CaptureWorkspaceGraphInfo();
            chart.Series.Clear();
            // With m_pOutput null, a redraw during the reload clears the chart instead of plotting
            // stale steps.
            m_pOutput = null;

            // Goes through the GraphInfo overload, so the pump is looked up again in the current
            // model and the tree is rebuilt.
            if (!Init(graphInfo))
                throw new InvalidOperationException("Pump Operations could not refresh pump '" + m_sID + "' in the current scenario. Check the pump curve and simulation outputs.");

            return Task.CompletedTask;
        }

        /// <summary>
        /// The speed range is read from the text boxes, so unapplied edits are saved too. Scenarios
        /// list only checked nodes, leaving out the greyed current one and nameless nodes.
        /// </summary>
        public GraphInfo CaptureWorkspaceGraphInfo() => new GraphInfo
        {
            GraphType = GraphType.DIGITALTWIN_PUMP_OPERATIONS,
            AssetType = (int)SewerAssetType.SWMM_PUMP,
            AssetId = m_sID,
            PumpMinSpeed = StringHandling.Str2Dbl(txtMin.Text, 0),
            PumpMaxSpeed = StringHandling.Str2Dbl(txtMax.Text, 0),
            PumpScatterPlot = chkScatterPlot.Checked,
            Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions, true),
            Scenarios = treeScenario.Nodes.Count == 0 ? new List<string>() : GetAllNodes(treeScenario.Nodes[0])
                .Where(node => node.Checked && node.ForeColor != SystemColors.GrayText && !String.IsNullOrWhiteSpace(node.Name))
                .Select(node => node.Name)
                .ToList()
        };
    }
}
