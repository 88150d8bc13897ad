/*
 * Implements a docked data window built around a tab control with data, tool, model and selection
 * trees, scenario and time controls, and an asset-type combo, all fed from the shared AssetService
 * and ModelService singletons. Other code reaches the window through the static Instance property,
 * which creates and loads the control on first use. UpdateWindow is the full refresh path: it
 * rebuilds the trees, refills the asset-type combo, updates selection and scenario controls,
 * restores the time step and reselects the stored tab. cmbAssetType_SelectedIndexChanged rebuilds
 * the asset data tree, whose groups and leaves depend on the water or sewer network and on the
 * selected asset-type index. The scenario dropdown built in the constructor routes to
 * license-checked twin-set, compare, push and redraw commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTab;
using DevExpress.XtraBars;
using CyneTra.AssetModule.SWMM;
using DevExpress.Utils.Menu;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using System.Data.OleDb;
using CyneTra.Core.Test;
using CyneTra.Core.Water;
using DevExpress.XtraPrinting.Shape;
using DevExpress.Utils;
using CyneTra.Core.Thermal;
using System.IO;
using CyneTra.Core.Swmm;
using CyneTra.Core.Wwtp;

namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl
    {
        /// <summary>
        /// Shared instance handed out by Instance. The constructor sets it only when it is still
        /// null, but DocWinData_Load overwrites it unconditionally, so the last control to load
        /// becomes the shared one.
        /// </summary>
        private static DocWinData        m_pInstance = null;
        private XtraTabControl tab;
        private XtraTabPage tabPageData;
        private TreeView treeViewData;
        private XtraTabPage tabPageTools;
        private ImageList imageList1;
        private TreeView treeViewTool;
        private XtraTabPage tabPageModel;
        private TreeView treeViewModel;
        private Panel panel1;
        private ComboBox cmbTime;
        private ComboBox cmbScenario;
        private Label lblScenario;
        private TrackBar trackTime;
        private Label lblTime;
        private Button btnCreateScenario;
        private XtraTabPage tabPageSelection;
        private TreeView treeViewSelection;
        private ToolStrip toolStrip2;
        private ToolStripButton btnClearSelection;
        private ToolStripButton btnRemoveSelection;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripDropDownButton btnSaveSelection;
        private ContextMenuStrip contextMenuQuery;
        private ToolStripMenuItem mnuNewQuery;
        private ToolStripMenuItem mnuEditQuery;
        private ToolStripSeparator mnuSeparator;
        private ToolStripMenuItem mnuDelete;
        private ContextMenuStrip contextMenuTwin;
        private ToolStripMenuItem mnuTwinNew;
        private ToolStripMenuItem mnuTwinEdit;
        private ToolStripSeparator toolStripTwinSeparator;
        private ToolStripMenuItem mnuTwinDelete;
        private ToolStripSplitButton btnAddSelection;
        private ToolStripSeparator toolStripSeparator2;
        private DevExpress.XtraEditors.DropDownButton btnScenario;
        private ContextMenuStrip contextMenuScenario;
        private ToolStripMenuItem mnuAlternativeSet;
        private ToolStripMenuItem mnuTwinClone;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btnSelectionOptions;
        private ToolStrip toolStripAsset;
        private ToolStripLabel lblAssetType;
        private ToolStripComboBox cmbAssetType;
        private ContextMenuStrip contextMenuAsset;
        private ToolStripMenuItem mnuAssetNew;
        private ToolStripMenuItem mnuAssetEdit;
        private ToolStripMenuItem mnuAssetClone;
        private ToolStripSeparator mnuAssetSeperator;
        private ToolStripMenuItem mnuAssetDelete;
        private ToolStripMenuItem mnuActivate;
        private ToolStripMenuItem mnuTwinLoad;
        private ToolStripMenuItem mnuTwinSave;
        private ToolStripMenuItem mnuTwinTable;
        private ToolStripMenuItem mnuTwinHeaderTable;
        private ToolStripMenuItem mnuTwinDetailTable;
        private ToolStripMenuItem mnuTwinRefresh;
        private ToolStripMenuItem mnuExecuteBranch;
        private ToolStripMenuItem mnuAssetRefresh;
        private ToolStripMenuItem mnuCloneQuery;
        private ToolStripMenuItem mnuTwinBatchRun;
        private ToolStripMenuItem mnuRefresh;
        private ToolStripMenuItem mnuAssetSensitivity;
        private ToolStripMenuItem mnuAssetBatchRun;
        private ToolStripMenuItem mnuTwinClearResults;
        private ToolStripSeparator mnuSensibilitySeperator;
        private ToolStripMenuItem mnuRiskGrouping;
        /// <summary>
        /// Set to true while UpdateWindow and UpdateScenarioCombo repopulate controls.
        /// UpdateScenarioCombo resets it to false on exit even when UpdateWindow called it, so the
        /// flag is already false during RestoreProjectStatus and the tab selection that follow.
        /// </summary>
        private bool                m_bInit = false;
        /// <summary>
        /// True only for the duration of ResetWindow's clearing and rebuilding of controls.
        /// </summary>
        private bool                m_bProjectClosing = false;
        /// <summary>
        /// When true, the next UpdateMapData filters the model data once and then clears the flag.
        /// UpdateWindow resets it to false.
        /// </summary>
        private bool                m_bNeedModelFilter = false;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Only the first instance created registers itself as the shared one. InitializeComponent
        /// has to run before the popup menu is attached, because btnScenario has no initializer and
        /// is still null until then.
        /// </summary>
        public DocWinData()
        {
            if (m_pInstance == null) m_pInstance = this;
            InitializeComponent();

            // Builds the scenario dropdown menu. The BeginGroup flags split it into three groups:
            // twin sets and compare, the two push operations, and map redraw.
            DXPopupMenu pMenu = new DXPopupMenu();
            DXMenuItem item;
            item = new DXMenuItem("Twin Sets ...");
            pMenu.Items.Add(item);
            item.Click += mnuAlternativeSet_Click;

            item = new DXMenuItem("Compare Scenario ...");
            pMenu.Items.Add(item);
            item.Click += mnuCompareScenario_Click;

            item = new DXMenuItem("Push Changes to Selected Scenarios ...");
            item.BeginGroup = true;
            pMenu.Items.Add(item);
            item.Click += mnuPushChanges_Click;

            item = new DXMenuItem("Push Changes to All Child Scenarios");
            pMenu.Items.Add(item);
            item.Click += mnuUpdateChildScenario_Click;

            item = new DXMenuItem("Redraw Map");
            item.BeginGroup = true;
            pMenu.Items.Add(item);
            item.Click += mnuRedrawMap_Click;

            btnScenario.DropDownControl = pMenu;
        }

        /// <summary>
        /// Water and sewer follow the same sequence. Each checks the matching license, saves the
        /// active scenario data, shows the matching set dialog, reloads alternative model data from
        /// the matching model info, then refreshes the model tree and time controls and clears the
        /// twin dirty flag. Saving first means the dialog opens on the current scenario state.
        /// </summary>
        public void LuanchTwinSets()
        {
            if (AssetModule.IsWater())
            {
                // If the license check fails, the method shows a message and returns before saving
                // anything.
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Water license.", MessageCategory.INFORMATION);
                    return;
                }

                AssetService.GetInstance().SaveActiveScenarioData(true, null, null, null, -1, null, null,false, null, null, null);

                frmAlternativeSet dlg = new frmAlternativeSet();
                // When Init returns false the dialog is never shown. In that case nothing is
                // reloaded or refreshed, and the dirty flag keeps its value.
                if (dlg.Init() == false) return;

                dlg.ShowDialog();
                // The reload runs after the dialog closes whatever its result, because the return
                // value of ShowDialog is not checked.
                AssetService.GetInstance().ReadAlternativeModelData(ModelService.GetInstance().ModelInfo);

                UpdateModelTree();
                UpdateTimeControls();
                AssetService.GetInstance().IsDigitalTwinDirty = false;
            }
            else
            {
                // Any network that is not water takes this branch, using the sewer license check,
                // the SWMM dialog and SWMMModelInfo.
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Sewer license.", MessageCategory.INFORMATION);
                    return;
                }

                AssetService.GetInstance().SaveActiveScenarioData(true, null, null, null, -1, null, null,false, null, null, null);

                frmSWMMAlternativeSet dlg = new frmSWMMAlternativeSet();
                if (dlg.Init() == false) return;

                dlg.ShowDialog();
                AssetService.GetInstance().ReadAlternativeModelData(ModelService.GetInstance().SWMMModelInfo);

                UpdateModelTree();
                UpdateTimeControls();
                AssetService.GetInstance().IsDigitalTwinDirty = false;
            }
        }
        /// <summary>
        /// Menu entry for the twin sets dialog. It shares LuanchTwinSets with any external caller.
        /// </summary>
        private void mnuAlternativeSet_Click(object sender, EventArgs e)
        {
            LuanchTwinSets();
        }

        private void mnuCompareScenario_Click(object sender, EventArgs e)
        {
            AssetModule.CompareScenario();
        }

        private void mnuPushChanges_Click(object sender, EventArgs e)
        {
            // All of the push-to-selected-scenarios work, including any scenario choice, happens
            // inside ScenarioUtl.
            ScenarioUtl.PushChangeToScenarios();
        }

        private void mnuUpdateChildScenario_Click(object sender, EventArgs e)
        {
           ScenarioUtl.UpdateChildScenarios(false);
        }

        private void mnuRedrawMap_Click(object sender, EventArgs e)
        {
            // Uses the same water or sewer license gate as LuanchTwinSets, but saves and reloads
            // nothing. It only issues a redraw command.
            if (AssetModule.IsWater())
            {
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Water license.", MessageCategory.INFORMATION);
                    return;
                }
            }
            else 
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Sewer license.", MessageCategory.INFORMATION);
                    return;
                }
            }

            // The redraw command carries AssetType -1 as passed here.
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.REDRAW_MAP_MODEL, AssetType = -1 });
        }

        /// <summary>
        /// Creates the control lazily and runs its load logic directly. Callers therefore get
        /// initialized trees and combos even if the control has never been shown.
        /// </summary>
        public static DocWinData Instance
        {
            get
            {
                if(m_pInstance == null)
                {
                    m_pInstance = new DocWinData();
                    m_pInstance.DocWinData_Load(null, null);
                }

                return m_pInstance;
            }
            // Lets other code replace or clear the shared instance. After it is set to null, the
            // next get builds a new control.
            set { m_pInstance = value; }
        }

        /// <summary>
        /// Public so the Instance getter can call it with null arguments. It re-registers this
        /// control as the shared instance before initializing its controls.
        /// </summary>
        public void DocWinData_Load(object sender, EventArgs e)
        {
            m_pInstance = this;
            InitControls();
        }
        /// <summary>
        /// Always returns true. It sets the scenario button tooltip, builds the trees and fills the
        /// asset-type combo, which in turn selects the stored active type.
        /// </summary>
        private  bool InitControls()
        {
            ToolTip toolTip = new ToolTip();
            toolTip.SetToolTip(btnCreateScenario, "Scenario Manager");

            InitTree();
            UpdateAssetDataControls();
            return true;
        }
        /// <summary>
        /// Returns the window to an empty project state. The scenario combo is cut down to a single
        /// Base entry and selected, the selection tree and saved-selection menu are emptied, and
        /// the trees are rebuilt. m_bProjectClosing is true while these changes, and any events
        /// they raise, take place.
        /// </summary>
        public void ResetWindow()
        {
            m_bProjectClosing = true;
            cmbScenario.Items.Clear();
            cmbScenario.Items.Add("Base");
            cmbScenario.SelectedIndex = 0;
            treeViewSelection.Nodes.Clear();
            btnSaveSelection.DropDownItems.Clear();
            InitTree();
            m_bProjectClosing = false;
        }
        /// <summary>
        /// Returns without doing anything when the asset service or its registry info is missing.
        /// The steps run in a fixed order: trees, asset-type combo, selection controls, scenario
        /// combo (which also opens the associated model), time step, then the stored tab.
        /// </summary>
        public void UpdateWindow()
        {
            if (AssetService.GetInstance() == null) return;
            if (AssetService.GetInstance().AssetRegInfo == null) return;

            m_bInit = true;
            m_bNeedModelFilter = false;
            bool bWater = AssetService.GetInstance().AssetRegInfo.IsWater();
            InitTree();
            UpdateAssetDataControls();

            UpdateSelectionControls();
            UpdateScenarioCombo();
            RestoreProjectStatus();
            try
            {
                // ActiveDataTab comes from the stored registry info. Any exception raised while
                // applying it is caught, and the current tab stays selected.
                tab.SelectedTabPageIndex = AssetService.GetInstance().AssetRegInfo.ActiveDataTab;
            }
            catch (Exception e) { }

            m_bInit = false;
        }

        /// <summary>
        /// A stored step of -1 is rewritten to 0 in the registry info itself before it is applied,
        /// so SetActiveTimeStep never receives -1 from here.
        /// </summary>
        private void RestoreProjectStatus()
        {
            AssetRegInfo info = AssetService.GetInstance().AssetRegInfo;
            if (info == null) return;

            if (info.ActiveTimeStep == -1) info.ActiveTimeStep = 0;
            SetActiveTimeStep(info.ActiveTimeStep);
        }
        private void cmbAssetType_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateAssetTree();
        }
        /// <summary>
        /// Rebuilds the data tree for the asset type selected in cmbAssetType and stores that index
        /// as the active water or sewer type. Each file-driven group gets one child per file from
        /// GetAssetAnalysisFiles, keyed as the group key plus the file name without extension.
        /// Risk, rehab and inspection children whose name equals the active analysis name get "
        /// (Active)" appended. Exceptions are caught, so a failure can leave the tree partly built.
        /// </summary>
        public void UpdateAssetTree()
        {
            try
            {
                // The tree is cleared first, so a negative selection or missing registry info
                // leaves it empty instead of stale.
                treeViewData.Nodes.Clear();

                if (cmbAssetType.SelectedIndex < 0) return;

                AssetRegInfo info = AssetService.GetInstance().AssetRegInfo;
                if (info == null) return;

                // The combo index doubles as the asset type number passed to the service.
                // UpdateAssetDataControls adds the items in enum order.
                int nAssetType = cmbAssetType.SelectedIndex;
                if (info.IsWater())
                {
                    info.WaterActiveAssetType = nAssetType;
                    // R&R Cost is a single leaf that does not depend on any analysis file.
                    treeViewData.Nodes.Add("RehabCost", "R&R Cost", 4, 4);

                    TreeNode parentLOF = treeViewData.Nodes.Add("AssetLOF", "LOF", 0, 1);
                    string[] aResult = AssetService.GetInstance().GetAssetAnalysisFiles(nAssetType, AssetNameType.LOF);
                    if (aResult != null && aResult.Length > 0)
                    {
                        foreach (string file in aResult)
                        {
                            // For example, a path ending in Main.dat gives the name Main, the key
                            // AssetLOFMain and the text Main. Paths whose name part is empty are
                            // skipped.
                            string sName = Path.GetFileNameWithoutExtension(file);
                            if (string.IsNullOrEmpty(sName))
                            {
                                continue;
                            }
                            string sNode = sName;

                            // LOF and COF children never get an active marker. Only risk, rehab
                            // and inspection children are compared against an active name.
                            parentLOF.Nodes.Add("AssetLOF" + sName, sNode, 62, 62);
                        }
                    }

                    TreeNode parentCOF = treeViewData.Nodes.Add("AssetCOF", "COF", 0, 1);
                    aResult = AssetService.GetInstance().GetAssetAnalysisFiles(nAssetType, AssetNameType.COF);
                    if (aResult != null && aResult.Length > 0)
                    {
                        foreach (string file in aResult)
                        {
                            string sName = Path.GetFileNameWithoutExtension(file);
                            if (string.IsNullOrEmpty(sName))
                            {
                                continue;
                            }
                            string sNode = sName;

                            parentCOF.Nodes.Add("AssetCOF" + sName, sNode, 63, 63);
                        }
                    }

                    TreeNode parentRisk = treeViewData.Nodes.Add("AssetRisk", "Risk", 0, 1);
                    aResult = AssetService.GetInstance().GetAssetAnalysisFiles(nAssetType, AssetNameType.RISK);
                    if (aResult != null && aResult.Length > 0)
                    {
                        // The active name is fetched once per rebuild. For example, with active
                        // name Base and files Base and Alt, the nodes become "Base (Active)" and
                        // "Alt".
                        string sActiveRisk = AssetService.GetInstance().GetActiveAssetAnalysisName(nAssetType, AssetNameType.RISK);

                        foreach (string file in aResult)
                        {
                            string sName = Path.GetFileNameWithoutExtension(file);
                            if (string.IsNullOrEmpty(sName))
                            {
                                continue;
                            }
                            string sNode = sName;
                            if (sName == sActiveRisk) sNode += " (Active)";
                            parentRisk.Nodes.Add("AssetRisk" + sName, sNode, 41, 41);
                        }
                    }

                    // The RUL group is fixed rather than file-driven and is added for every asset
                    // type on both sides.
                    TreeNode parentRUL = treeViewData.Nodes.Add("RUL", "Remaining Useful Life", 0, 1);
                    parentRUL.Nodes.Add("AssetRUL", "Remaining Useful Life", 53, 53);
                    parentRUL.Nodes.Add("RULReport", "Report", 5, 5);

                    // On the water side, the rehab, AI/ML, CIP, project management and report
                    // groups appear only for asset type index 5.
                    if (nAssetType == 5)
                    {
                        TreeNode parentRehab = treeViewData.Nodes.Add("AssetRehab", "R&R Diagram", 0, 1);
                        aResult = AssetService.GetInstance().GetAssetAnalysisFiles(nAssetType, AssetNameType.REHAB);
                        if (aResult != null && aResult.Length > 0)
                        {
                            string sActiveRehab = AssetService.GetInstance().GetActiveAssetAnalysisName(nAssetType, AssetNameType.REHAB);

                            foreach (string file in aResult)
                            {
                                string sName = Path.GetFileNameWithoutExtension(file);
                                if (string.IsNullOrEmpty(sName))
                                {
                                    continue;
                                }
                                string sNode = sName;
                                if (sName == sActiveRehab) sNode += " (Active)";

                                parentRehab.Nodes.Add("AssetRehab" + sName, sNode, 42, 42);
                            }
                        }

                        TreeNode parentAI = treeViewData.Nodes.Add("AIML", "AI/ML", 0, 1);
                        TreeNode failure = parentAI.Nodes.Add("AIFailurePrediction", "Failure Prediction", 0, 1);
                        failure.Nodes.Add("AIFailurePredictionResults", "Failure Prediction Results", 5, 5);
                        failure.Nodes.Add("AIFailurePredictionChart", "Failure Prediction Chart", 8, 8);
                        failure.Nodes.Add("AIFailureRootCause", "Failure Root Cause", 6, 6);
                        parentAI.Nodes.Add("AILoadForecast", "Demand Forecast Results", 5, 5);
                        parentAI.Nodes.Add("AIAnomalyDetection", "Anomaly Detection", 6, 6);
                        parentAI.Nodes.Add("AITSForecast", "Timeseries Forecast", 8, 8);

                        TreeNode parentRehabPlan = treeViewData.Nodes.Add("RehabPlan", "CIP", 0, 1);
                        parentRehabPlan.Nodes.Add("RehabAI", "AI/ML Root Cause", 5, 5);
                        parentRehabPlan.Nodes.Add("RehabLCCA", "LCCA", 5, 5);

                        TreeNode parentPM = treeViewData.Nodes.Add("Project", "Project Management", 0, 1);
                        // Project children come from scenario names rather than files, carry no
                        // active marker, and skip empty names.
                        string[] aScenario = AssetService.GetInstance().GetProjectManagementScenarioNames(nAssetType);
                        if (aScenario != null && aScenario.Length > 0)
                        {
       
                            foreach (string scenario in aScenario)
                            {
                                if (string.IsNullOrEmpty(scenario))
                                {
                                    continue;
                                }
                                parentPM.Nodes.Add("AssetProject" + scenario, scenario, 20, 20);
                            }
                        }
                       
                        TreeNode parentReport = treeViewData.Nodes.Add("Report", "Report", 0, 1);
                        parentReport.Nodes.Add("FailurePredictionSummary", "Failure Prediction Summary", 7, 7);
                        parentReport.Nodes.Add("RiskSummary", "Risk Summary", 7, 7);
                    }
                }
                else
                {
                    // The sewer branch stores the index as the sewer active type. It uses its own
                    // array variables but the same key and text scheme as the water branch.
                    info.SewerActiveAssetType = nAssetType;

                    // Defect Code and Inspection appear only for sewer types 0 and 8. Defect Code
                    // is added before R&R Cost, so it becomes the first node.
                    if (nAssetType == 0 || nAssetType == 8)
                    {
                        treeViewData.Nodes.Add("DefectCode", "Defect Code", 3, 3);
                    }

                    treeViewData.Nodes.Add("RehabCost", "R&R Cost", 4, 4);

                    if (nAssetType == 0 || nAssetType == 8)
                    {
                        TreeNode parentInspection = treeViewData.Nodes.Add("AssetInspection", "Inspection", 0, 1);
                        string[] aResult = AssetService.GetInstance().GetAssetAnalysisFiles(nAssetType, AssetNameType.INSPECTION);
                        if (aResult != null && aResult.Length > 0)
                        {
                            string sActiveInspection = AssetService.GetInstance().GetActiveAssetAnalysisName(nAssetType, AssetNameType.INSPECTION);

                            foreach (string file in aResult)
                            {
                                string sName = Path.GetFileNameWithoutExtension(file);
                                if (string.IsNullOrEmpty(sName))
                                {
                                    continue;
                                }
                                string sNode = sName;
                                if (sName == sActiveInspection) sNode += " (Active)";

                                parentInspection.Nodes.Add("AssetInspection" + sName, sNode, 2, 2);
                            }
                        }
 
                    }   
                    // LOF, COF, Risk and RUL are built for every sewer type, just as on the water
                    // side.
                    TreeNode parentLOF = treeViewData.Nodes.Add("AssetLOF", "LOF", 0, 1);
                    string[] aLOF = AssetService.GetInstance().GetAssetAnalysisFiles(nAssetType, AssetNameType.LOF);
                    if (aLOF != null && aLOF.Length > 0)
                    {
                        foreach (string file in aLOF)
                        {
                            string sName = Path.GetFileNameWithoutExtension(file);
                            if (string.IsNullOrEmpty(sName))
                            {
                                continue;
                            }
                            string sNode = sName;

                            parentLOF.Nodes.Add("AssetLOF" + sName, sNode, 62, 62);
                        }
                    }

                    TreeNode parentCOF = treeViewData.Nodes.Add("AssetCOF", "COF", 0, 1);
                    string[] aCOF = AssetService.GetInstance().GetAssetAnalysisFiles(nAssetType, AssetNameType.COF);
                    if (aCOF != null && aCOF.Length > 0)
                    {
                        foreach (string file in aCOF)
                        {
                            string sName = Path.GetFileNameWithoutExtension(file);
                            if (string.IsNullOrEmpty(sName))
                            {
                                continue;
                            }
                            string sNode = sName;

                            parentCOF.Nodes.Add("AssetCOF" + sName, sNode, 63, 63);
                        }
                    }

                    TreeNode parentRisk = treeViewData.Nodes.Add("AssetRisk", "Risk", 0, 1);
                    string[] aRisk = AssetService.GetInstance().GetAssetAnalysisFiles(nAssetType, AssetNameType.RISK);
                    if (aRisk != null && aRisk.Length > 0)
                    {
                        string sActiveRisk = AssetService.GetInstance().GetActiveAssetAnalysisName(nAssetType, AssetNameType.RISK);

                        foreach (string file in aRisk)
                        {
                            string sName = Path.GetFileNameWithoutExtension(file);
                            if (string.IsNullOrEmpty(sName))
                            {
                                continue;
                            }
                            string sNode = sName;
                            if (sName == sActiveRisk) sNode += " (Active)";

                            parentRisk.Nodes.Add("AssetRisk" + sName, sNode, 41, 41);
                        }
                    }

                    TreeNode parentRUL = treeViewData.Nodes.Add("RUL", "Remaining Useful Life", 0, 1);
                    parentRUL.Nodes.Add("AssetRUL", "Remaining Useful Life", 53, 53);
                    parentRUL.Nodes.Add("RULReport", "Report", 5, 5);

                    if (nAssetType == 0 || nAssetType == 8)
                    {
                        TreeNode parentRehab = treeViewData.Nodes.Add("AssetRehab", "R&R Diagram", 0, 1);
                        // aLOF is reused here to hold the rehab file list.
                        aLOF = AssetService.GetInstance().GetAssetAnalysisFiles(nAssetType, AssetNameType.REHAB);
                        if (aLOF != null && aLOF.Length > 0)
                        {
                            string sActiveRehab = AssetService.GetInstance().GetActiveAssetAnalysisName(nAssetType, AssetNameType.REHAB);

                            foreach (string file in aLOF)
                            {
                                string sName = Path.GetFileNameWithoutExtension(file);
                                if (string.IsNullOrEmpty(sName))
                                {
                                    continue;
                                }
                                string sNode = sName;
                                if (sName == sActiveRehab) sNode += " (Active)";

                                parentRehab.Nodes.Add("AssetRehab" + sName, sNode, 42, 42);
                            }
                        }

                        TreeNode parentAI = treeViewData.Nodes.Add("AIML", "AI/ML", 0, 1);
                        TreeNode failure = parentAI.Nodes.Add("AIFailurePrediction", "Failure Prediction", 0, 1);
                        failure.Nodes.Add("AIFailurePredictionResults", "Failure Prediction Results", 5, 5);
                        failure.Nodes.Add("AIFailurePredictionChart", "Failure Prediction Chart", 8, 8);
                        failure.Nodes.Add("AIFailureRootCause", "Failure Root Cause", 6, 6);
                        parentAI.Nodes.Add("AILoadForecast", "Demand Forecast Results", 5, 5);
                        parentAI.Nodes.Add("AIAnomalyDetection", "Anomaly Detection", 6, 6);
                        parentAI.Nodes.Add("AITSForecast", "Timeseries Forecast", 8, 8);

                        TreeNode parentRehabPlan = treeViewData.Nodes.Add("RehabPlan", "CIP", 0, 1);
                        parentRehabPlan.Nodes.Add("RehabAI", "AI/ML Root Cause", 5, 5);
                        parentRehabPlan.Nodes.Add("RehabLCCA", "LCCA", 5, 5);

                        // Within the 0 or 8 block, Project Management is added only for type 8, so
                        // for type 0 the CIP group is followed directly by Report.
                        if (nAssetType == 8)
                        {
                            TreeNode parentPM = treeViewData.Nodes.Add("Project", "Project Management", 0, 1);
                            string[] aScenario = AssetService.GetInstance().GetProjectManagementScenarioNames(nAssetType);
                            if (aScenario != null && aScenario.Length > 0)
                            {
                                foreach (string scenario in aScenario)
                                {
                                    if (string.IsNullOrEmpty(scenario))
                                    {
                                        continue;
                                    }
                                    
                                    parentPM.Nodes.Add("AssetProject" + scenario, scenario, 20, 20);
                                }
                            }
                        }

                        TreeNode parentReport = treeViewData.Nodes.Add("Report", "Report", 0, 1);
                        parentReport.Nodes.Add("FailurePredictionSummary", "Failure Prediction Summary", 7, 7);
                        parentReport.Nodes.Add("RiskSummary", "Risk Summary", 7, 7);

                    }
                }

                // After everything is expanded, EnsureVisible on the first node scrolls the
                // rebuilt tree back to its top.
                treeViewData.ExpandAll();
                if (treeViewData.Nodes != null && treeViewData.Nodes.Count > 0)
                {
                    treeViewData.Nodes[0].EnsureVisible();
                }
                treeViewData.Refresh();

                // Resets the service's asset analysis data after each rebuild that completes. A
                // rebuild that returns early or throws skips this step.
                AssetService.GetInstance().ResetAssetAnalysisData();
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Maps an analysis type to the key of its top-level group in the data tree. It returns
        /// null for types with no key here (REHAB, RATE, ASSET_CODE, DEFECT_CODE and unlisted
        /// values) or when that key is not among the top-level nodes, because ContainsKey searches
        /// only the root collection.
        /// </summary>
        private TreeNode GetAssetParentNode(AssetNameType nType)
        {
            TreeNode pNode = null;
            string sParent = "";
            switch (nType)
            {
                case AssetNameType.INSPECTION:
                    sParent = "AssetInspection";
                    break;
                case AssetNameType.RISK:
                    sParent = "AssetRisk";
                    break;
                case AssetNameType.REHAB:
                    break;
                case AssetNameType.RATE:
                    break;
                case AssetNameType.PROJECT_MANAGEMENT:
                    sParent = "Project";
                    break;
                case AssetNameType.ASSET_CODE:
                    break;
                case AssetNameType.DEFECT_CODE:
                    break;
                case AssetNameType.LOF:
                    sParent = "AssetLOF";
                    break;
                case AssetNameType.COF:
                    sParent = "AssetCOF";
                    break;
                case AssetNameType.RUL:
                    sParent = "AssetRUL";
                    break;
                default:
                    break;
            }
            if (string.IsNullOrEmpty(sParent)) return null;
            if (treeViewData.Nodes.ContainsKey(sParent)) pNode = treeViewData.Nodes[sParent];

            return pNode;
        }

        /// <summary>
        /// Moves the " (Active)" marker within one group without rebuilding the tree. The node
        /// whose bare name equals the service's active name gains the marker, and any other marked
        /// node loses it. It returns early when no asset type is selected, there is no active name,
        /// or the group is missing or empty. For example, nodes "A (Active)" and "B" with active
        /// name B become "A" and "B (Active)".
        /// </summary>
        private void SetAssetActiveFlag(AssetNameType nType)
        {
             int nAssetType = cmbAssetType.SelectedIndex;
            if (nAssetType < 0) return;

            string sActive = AssetService.GetInstance().GetActiveAssetAnalysisName(nAssetType, nType);
            if (string.IsNullOrEmpty(sActive)) return;

            TreeNode pParent = GetAssetParentNode(nType);
            if (pParent == null) return;

            if (pParent.Nodes.Count < 1) return;

            foreach (TreeNode node in pParent.Nodes)
            {
                // The marker is stripped so that node names can be compared with the plain active
                // name.
                string sPure = StringHandling.GetFirstToken(node.Text, "(Active)");
                if (string.IsNullOrEmpty(sPure))
                {
                    continue;
                }
                else if (sPure == sActive)
                {
                    // A node that is already marked is left unchanged. Because the check is
                    // IndexOf greater than 0, a marker at position 0 counts as absent.
                    if (node.Text.IndexOf("(Active)") > 0)
                    {
                        continue;
                    }

                    node.Text = sPure + " (Active)";
                }
                else if (node.Text.IndexOf("(Active)") > 0)
                {
                    // The node for a previously active analysis is set back to its bare name.
                    node.Text = sPure;
                }
            }
        }
        /// <summary>
        /// Refills the asset-type combo with enum names for the water or sewer network and
        /// reselects the stored active type. UpdateAssetTree treats the selected index as the asset
        /// number, so the item order has to follow the enum. An exception, such as one from a
        /// stored index outside the list, is caught and leaves the combo filled.
        /// </summary>
        private void UpdateAssetDataControls()
        {
            try {
                AssetRegInfo info = AssetService.GetInstance().AssetRegInfo;
                if (info == null) return;

                cmbAssetType.Items.Clear();
                if (info.IsWater())
                {
                    // Walks every value from WMAIN to PLANT inclusive. Each value's ToString
                    // becomes the item text.
                    for (WaterAssetType type = WaterAssetType.WMAIN; type <= WaterAssetType.PLANT; ++type)
                    {
                        cmbAssetType.Items.Add(type.ToString());
                    }

                    cmbAssetType.SelectedIndex = info.WaterActiveAssetType;
                }
                else
                {
                    for (SewerAssetType type = SewerAssetType.SPIPE; type <= SewerAssetType.WWTP; ++type)
                    {
                        cmbAssetType.Items.Add(type.ToString());
                    }

                    cmbAssetType.SelectedIndex = info.SewerActiveAssetType;
                }
            }
            catch (Exception e) {}
        }
        /// <summary>
        /// Rebuilds the scenario list with Base first, then each other scenario shown as its name,
        /// or as "Name, Comment" when a comment exists (for example S1 with comment Peak shows as
        /// "S1, Peak"). It then selects the active scenario and opens the model associated with it.
        /// m_bInit is true while this runs and false afterwards.
        /// </summary>
        public void UpdateScenarioCombo()
        {
            m_bInit = true;
            try
            {
                string sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                cmbScenario.Items.Clear();
                cmbScenario.Items.Add("Base");

                List<ScenarioInfo> aScenario = AssetService.GetInstance().GetScenarioInfos();
                if (aScenario != null)
                foreach (var pInfo in aScenario)
                {
                    // A scenario named Base is skipped so that only one Base entry is listed.
                    if (pInfo.Name == "Base") continue;
                    cmbScenario.Items.Add(pInfo.Name + (string.IsNullOrWhiteSpace(pInfo.Comment) ? "" : ", " + pInfo.Comment));
                }

                if (aScenario != null)
                {
                    // A stored active name that is not found in the service's list falls back to
                    // Base. The same happens when the list is null, and in both cases the fallback
                    // is written back to the registry info.
                    if (!aScenario.Any(p => p.Name == sActiveScenario))
                    {
                        sActiveScenario = "Base";
                        AssetService.GetInstance().AssetRegInfo.ActiveScenario = sActiveScenario;
                    }
                }
                else
                {
                    sActiveScenario = "Base";
                    AssetService.GetInstance().AssetRegInfo.ActiveScenario = sActiveScenario;
                }
                // The ", " separator passed here is the same one used to append comments to the
                // item text.
                WinControl.SelectComboItem(cmbScenario, sActiveScenario, ", ");
                // If no item matched, the first item, Base, is selected.
                if (string.IsNullOrEmpty(cmbScenario.Text) || cmbScenario.SelectedIndex < 0) cmbScenario.SelectedIndex = 0;

                // Runs after the selection is settled and inside the try, so an exception here is
                // caught too.
                OpenAssociatedModel();
            }
            catch (Exception e) {}
            m_bInit = false;
        }
        /// <summary>
        /// Filters the water or sewer model data at most once per request. The flag is cleared
        /// after filtering, so repeated calls do nothing until m_bNeedModelFilter is set again. An
        /// early return because a service or the registry info is missing leaves the flag as it
        /// was.
        /// </summary>
        public void UpdateMapData()
        {
            if (AssetService.GetInstance() == null) return;

            AssetRegInfo info = AssetService.GetInstance().AssetRegInfo;
            if (info == null) return;

            if (ModelService.GetInstance() == null) return;

            if(m_bNeedModelFilter)
            {
                if (info.IsWater())
                    ModelWrapper.FilterModelData(ModelService.GetInstance().ModelInfo);
                else
                    ModelWrapper.FilterModelData(ModelService.GetInstance().SWMMModelInfo);

                m_bNeedModelFilter = false;
            }

        }
    }
}
