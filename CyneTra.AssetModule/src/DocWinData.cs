/*
 * Hosts a docked Windows Forms panel with data, tool, model and selection tabs, a scenario
 * selector and menus for digital twin sets. The constructor builds the controls, attaches the
 * script and notebook controllers to the tool tree, configures the scenario lookup tree and the
 * score menu items, and fills the scenario drop-down menu. The first panel constructed claims the
 * shared instance in m_pInstance; Instance creates one lazily if none exists, while
 * ExistingInstance and TryRefreshAssetTree read it without creating one. UpdateWindow and
 * ResetWindow rebuild the trees and the selector when a project's asset registry loads or closes,
 * and the Refresh methods move tree rebuilds onto the UI thread when called from other threads.
 * Twin set and redraw actions check the water or sewer license before they call the asset and
 * model services.
 */
namespace CyneTra.AssetModule
{
    using System;
    using System.Collections.Concurrent;
    using System.Windows.Forms;
    using System.Reflection;
    using ArcGIS.Desktop.Mapping;
    using ArcGIS.Desktop.Editing;
    using ArcGIS.Desktop.Framework.Contracts;
    using CyneTra.ArcGISNative;
    using CyneTra.Core.Common;
    using CyneTra.Core.Info;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.Utils.Menu;
    using TelraTec.Model;
    using DevExpress.XtraTreeList;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using CyneTra.Core.Water;
    using CyneTra.Application;
    using DevExpress.XtraCharts;
    using System.Drawing.Printing;
    using System.IO;
    using DevExpress.XtraGrid.Columns;
    using System.Security.Cryptography;
    using CyneTra.Application.Scripts;
    using CyneTra.AssetModule.Scripts;
    using CyneTra.AssetModule.Notebooks;
    using CyneTra.Application.Notebooks;
    public partial class DocWinData : System.Windows.Forms.UserControl, IScenarioActivationHost
    {
        readonly ScenarioService _scenarioActivationService;
        ScenarioActivationObservation _lastScenarioLoad;
        /// <summary>
        /// Set to true for the whole of UpdateWindow and back to false at its end, so code that
        /// reads it can tell a programmatic refresh from a user change.
        /// </summary>
        bool m_bInit;
        /// <summary>
        /// Set to true only while ResetWindow rebinds the selector and clears the trees.
        /// </summary>
        bool m_bProjectClosing;
        bool m_bNeedModelFilter;
        /// <summary>
        /// Starts as an empty model built from null and is replaced by each call to
        /// BindScenarioSelector.
        /// </summary>
        ScenarioTreeSelectorModel m_pScenarioSelectorModel;
        private System.Windows.Forms.ToolStripMenuItem mnuPipeScore;
        private System.Windows.Forms.ToolStripMenuItem mnuManholeScore;

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraTab.XtraTabControl tab;
        private DevExpress.XtraTab.XtraTabPage tabPageData;
        private System.Windows.Forms.TreeView treeViewData;
        private DevExpress.XtraTab.XtraTabPage tabPageTools;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.TreeView treeViewTool;
        private DevExpress.XtraTab.XtraTabPage tabPageModel;
        private System.Windows.Forms.TreeView treeViewModel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ComboBox cmbTime;
        private DevExpress.XtraEditors.TreeListLookUpEdit cmbScenario;
        private DevExpress.XtraTreeList.TreeList treeScenarioLookup;
        private System.Windows.Forms.Label lblScenario;
        private System.Windows.Forms.TrackBar trackTime;
        private System.Windows.Forms.Label lblTime;
        private System.Windows.Forms.Button btnCreateScenario;
        private DevExpress.XtraTab.XtraTabPage tabPageSelection;
        private System.Windows.Forms.TreeView treeViewSelection;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnClearSelection;
        private System.Windows.Forms.ToolStripButton btnRemoveSelection;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripDropDownButton btnSaveSelection;
        private System.Windows.Forms.ContextMenuStrip contextMenuQuery;
        private System.Windows.Forms.ToolStripMenuItem mnuNewQuery;
        private System.Windows.Forms.ToolStripMenuItem mnuEditQuery;
        private System.Windows.Forms.ToolStripSeparator mnuSeparator;
        private System.Windows.Forms.ToolStripMenuItem mnuDelete;
        private System.Windows.Forms.ContextMenuStrip contextMenuTwin;
        private System.Windows.Forms.ToolStripMenuItem mnuTwinNew;
        private System.Windows.Forms.ToolStripMenuItem mnuTwinEdit;
        private System.Windows.Forms.ToolStripSeparator toolStripTwinSeparator;
        private System.Windows.Forms.ToolStripMenuItem mnuTwinDelete;
        private System.Windows.Forms.ToolStripSplitButton btnAddSelection;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private DevExpress.XtraEditors.DropDownButton btnScenario;
        private System.Windows.Forms.ContextMenuStrip contextMenuScenario;
        private System.Windows.Forms.ToolStripMenuItem mnuAlternativeSet;
        private System.Windows.Forms.ToolStripMenuItem mnuTwinClone;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnSelectionOptions;
        private System.Windows.Forms.ToolStrip toolStripAsset;
        private System.Windows.Forms.ToolStripLabel lblAssetType;
        private System.Windows.Forms.ToolStripComboBox cmbAssetType;
        private System.Windows.Forms.ContextMenuStrip contextMenuAsset;
        private System.Windows.Forms.ToolStripMenuItem mnuAssetNew;
        private System.Windows.Forms.ToolStripMenuItem mnuAssetEdit;
        private System.Windows.Forms.ToolStripMenuItem mnuAssetClone;
        private System.Windows.Forms.ToolStripSeparator mnuAssetSeperator;
        private System.Windows.Forms.ToolStripMenuItem mnuAssetDelete;
        private System.Windows.Forms.ToolStripMenuItem mnuActivate;
        private System.Windows.Forms.ToolStripMenuItem mnuTwinLoad;
        private System.Windows.Forms.ToolStripMenuItem mnuTwinSave;
        private System.Windows.Forms.ToolStripMenuItem mnuTwinTable;
        private System.Windows.Forms.ToolStripMenuItem mnuTwinHeaderTable;
        private System.Windows.Forms.ToolStripMenuItem mnuTwinDetailTable;
        private System.Windows.Forms.ToolStripMenuItem mnuTwinRefresh;
        private System.Windows.Forms.ToolStripMenuItem mnuExecuteBranch;
        private System.Windows.Forms.ToolStripMenuItem mnuAssetRefresh;
        private System.Windows.Forms.ToolStripMenuItem mnuCloneQuery;
        private System.Windows.Forms.ToolStripMenuItem mnuTwinBatchRun;
        private System.Windows.Forms.ToolStripMenuItem mnuRefresh;
        private System.Windows.Forms.ToolStripMenuItem mnuAssetSensitivity;
        private System.Windows.Forms.ToolStripMenuItem mnuAssetBatchRun;
        private System.Windows.Forms.ToolStripMenuItem mnuTwinClearResults;
        private System.Windows.Forms.ToolStripSeparator mnuSensibilitySeperator;
        private System.Windows.Forms.ToolStripMenuItem mnuRiskGrouping;
        private System.Windows.Forms.ToolStripMenuItem mnuDraftRehab;

        public DocWinData()
        {
            _scenarioActivationService = new ScenarioService();
            m_bInit = false;
            m_bProjectClosing = false;
            m_bNeedModelFilter = false;
            m_pScenarioSelectorModel = ScenarioTreeSelectorModel.Create(null);
            components = null;

            // Only the first panel constructed claims the shared instance, so later instances do
            // not replace it here. DocWinData_Load reassigns it unconditionally.
            if (m_pInstance == null)
                m_pInstance = this;

            // Has to run before the tree controllers are built, because both of them are handed
            // treeViewTool, which this call creates.
            InitializeComponent();
            m_scriptTree = new ScriptTreeController(treeViewTool, new ScriptLibrary());

            // The notebook controller gets both the library and its CaptureContext method, and it
            // shares treeViewTool with the script controller, so both fill the same tool tree.
            var pNotebookLibrary = new NotebookLibrary();
            m_notebookTree = new NotebookTreeController(treeViewTool, pNotebookLibrary, pNotebookLibrary.CaptureContext);
            ConfigureScenarioSelector();
            ConfigureScoreMenus();
            // Builds the drop-down menu for btnScenario. Items with BeginGroup set start a new
            // visual group, which separates the push actions and the redraw action from the twin
            // set and compare entries.
            DXPopupMenu pAltSet = new DXPopupMenu();

            DXMenuItem pItem = new DXMenuItem();
            pItem.Caption = "Twin Sets ...";
            pAltSet.Items.Add(pItem);
            pItem.Click += new EventHandler(mnuAlternativeSet_Click);

            pItem = new DXMenuItem();
            pItem.Caption = "Compare Scenario ...";
            pAltSet.Items.Add(pItem);
            pItem.Click += new EventHandler(mnuCompareScenario_Click);

            pItem = new DXMenuItem();
            pItem.Caption = "Push Changes to Selected Scenarios ...";
            pItem.BeginGroup = true;
            pAltSet.Items.Add(pItem);
            pItem.Click += mnuPushChanges_Click;

            pItem = new DXMenuItem();
            pItem.Caption = "Push Changes to All Child Scenarios";
            pAltSet.Items.Add(pItem);
            pItem.Click += mnuUpdateChildScenario_Click;

            pItem = new DXMenuItem();
            pItem.Caption = "Redraw Map";
            pItem.BeginGroup = true;
            pAltSet.Items.Add(pItem);
            pItem.Click += mnuRedrawMap_Click;

            btnScenario.DropDownControl = pAltSet;
        }

        /// <summary>
        /// Turns the lookup into a read-only hierarchical picker. Rows are linked by ScenarioId and
        /// ParentScenarioId, and the single DisplayText column is both shown and used as the tree
        /// column.
        /// </summary>
        private void ConfigureScenarioSelector()
        {
            cmbScenario.AccessibleName = "DataExplorerScenarioSelector";
            treeScenarioLookup.AccessibleName = "DataExplorerScenarioSelectorTree";
            cmbScenario.Properties.ValueMember = "ScenarioId";
            cmbScenario.Properties.DisplayMember = "DisplayText";
            cmbScenario.Properties.NullText = string.Empty;
            cmbScenario.Properties.AutoExpandAllNodes = true;
            cmbScenario.Properties.TextEditStyle = TextEditStyles.HideTextEditor;

            treeScenarioLookup.KeyFieldName = "ScenarioId";
            treeScenarioLookup.ParentFieldName = "ParentScenarioId";
            // Rows whose ParentScenarioId equals the empty string become top-level nodes. Any
            // other parent value nests a row under the row with that ScenarioId.
            treeScenarioLookup.RootValue = string.Empty;
            treeScenarioLookup.Columns.Clear();
            var pNameColumn = treeScenarioLookup.Columns.AddVisible("DisplayText");
            pNameColumn.Caption = "Scenario";
            treeScenarioLookup.TreeViewColumn = pNameColumn;
            treeScenarioLookup.OptionsView.ShowColumns = false;
            treeScenarioLookup.OptionsView.ShowHorzLines = false;
            treeScenarioLookup.OptionsView.ShowVertLines = false;
            treeScenarioLookup.OptionsView.ShowIndicator = false;
            treeScenarioLookup.OptionsView.ShowAutoFilterRow = false;
            treeScenarioLookup.OptionsView.ShowCheckBoxes = false;
            treeScenarioLookup.OptionsView.ShowButtons = true;
            treeScenarioLookup.OptionsBehavior.Editable = false;
            treeScenarioLookup.OptionsBehavior.DragNodes = false;
            treeScenarioLookup.OptionsBehavior.EnableFiltering = false;
            treeScenarioLookup.OptionsSelection.MultiSelect = false;
            treeScenarioLookup.OptionsCustomization.AllowSort = false;
            treeScenarioLookup.OptionsCustomization.AllowFilter = false;
            treeScenarioLookup.OptionsCustomization.AllowColumnMoving = false;
            treeScenarioLookup.OptionsCustomization.AllowBandMoving = false;
            treeScenarioLookup.OptionsMenu.EnableColumnMenu = false;
            treeScenarioLookup.OptionsMenu.EnableFooterMenu = false;
            treeScenarioLookup.OptionsMenu.EnableNodeMenu = false;
            treeScenarioLookup.OptionsFind.AllowFindPanel = false;
            cmbScenario.Popup += new EventHandler(cmbScenario_Popup);
            cmbScenario.KeyPress += cmbScenario_KeyPress;
        }

        /// <summary>
        /// Expands every node each time the popup opens, so the whole scenario hierarchy is visible
        /// without manual expanding.
        /// </summary>
        private void cmbScenario_Popup(object sender, EventArgs e)
        {
            treeScenarioLookup.ExpandAll();
        }

        /// <summary>
        /// Together with HideTextEditor, this limits the editor to picking from the tree. Printable
        /// characters are swallowed, while control keys such as Backspace or Enter are passed
        /// through.
        /// </summary>
        private void cmbScenario_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// EditValue is matched against the ValueMember ScenarioId of the new Rows. An id that is
        /// missing from the rows leaves nothing matched, and the editor then shows the empty
        /// NullText.
        /// </summary>
        private void BindScenarioSelector(ScenarioTreeSelectorModel pModel, string sScenarioId)
        {
            m_pScenarioSelectorModel = pModel;
            cmbScenario.Properties.DataSource = pModel.Rows;
            cmbScenario.EditValue = sScenarioId;
        }

        /// <summary>
        /// Creates the two score items hidden and places them in the asset context menu just before
        /// mnuDraftRehab. For example, if mnuDraftRehab is at index 5, Pipe Score goes to 5,
        /// Manhole Score to 6, and mnuDraftRehab moves to 7. If mnuDraftRehab is not in the menu,
        /// both items are appended at the end.
        /// </summary>
        private void ConfigureScoreMenus()
        {
            mnuPipeScore = new ToolStripMenuItem();
            mnuPipeScore.Name = "mnuPipeScore";
            mnuPipeScore.Text = "Pipe Score...";
            mnuPipeScore.Visible = false;
            mnuPipeScore.Click += new EventHandler(mnuPipeScore_Click);

            mnuManholeScore = new ToolStripMenuItem();
            mnuManholeScore.Name = "mnuManholeScore";
            mnuManholeScore.Text = "Manhole Score...";
            mnuManholeScore.Visible = false;
            mnuManholeScore.Click += new EventHandler(mnuManholeScore_Click);

            int nRiskGroupingIndex = contextMenuAsset.Items.IndexOf(mnuDraftRehab);
            if (nRiskGroupingIndex >= 0)
            {
                contextMenuAsset.Items.Insert(nRiskGroupingIndex, mnuPipeScore);
                contextMenuAsset.Items.Insert(nRiskGroupingIndex + 1, mnuManholeScore);
            }
            else
            {
                contextMenuAsset.Items.Add(mnuPipeScore);
                contextMenuAsset.Items.Add(mnuManholeScore);
            }
        }

        #region Digital Twins

        /// <summary>
        /// The water and sewer branches follow the same steps with different dialogs and model
        /// info. Each checks the license, saves the active scenario data, and opens the twin set
        /// dialog. After the dialog closes, it reloads the alternative model data, refreshes the
        /// model tree and time controls, and clears the dirty flag.
        /// </summary>
        public void LuanchTwinSets()
        {
            if (AssetModule.IsWater())
            {
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Water license.", MessageCategory.Failed, null);
                    return;
                }

                // Writes the active scenario's data out before the dialog opens, so the dialog
                // works from stored data rather than from unsaved edits.
                AssetService.GetInstance().SaveActiveScenarioData();

                var pAlternativeSetDlg = new frmAlternativeSet();
                // If Init fails, the method returns before anything is reloaded, so the trees and
                // the dirty flag stay as they were.
                if (!pAlternativeSetDlg.Init()) return;

                pAlternativeSetDlg.ShowDialog();
                // Runs however the dialog was closed, so the model data is always reread from the
                // water ModelInfo after the dialog ends.
                AssetService.GetInstance().ReadAlternativeModelData(ModelService.GetInstance().ModelInfo, null);

                UpdateModelTree();
                UpdateTimeControls();
                AssetService.GetInstance().IsDigitalTwinDirty = false;
            }
            else // Sewer
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Sewer license.", MessageCategory.Failed, null);
                    return;
                }

                AssetService.GetInstance().SaveActiveScenarioData();

                var pAlternativeSetDlg = new SWMM.frmSWMMAlternativeSet();
                if (!pAlternativeSetDlg.Init()) return;

                pAlternativeSetDlg.ShowDialog();
                // Same reload as the water branch, but from SWMMModelInfo.
                AssetService.GetInstance().ReadAlternativeModelData(ModelService.GetInstance().SWMMModelInfo, null);

                UpdateModelTree();
                UpdateTimeControls();
                AssetService.GetInstance().IsDigitalTwinDirty = false;
            }
        }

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
            ScenarioUtl.PushChangeToScenarios();
        }

        private void mnuUpdateChildScenario_Click(object sender, EventArgs e)
        {
            ScenarioUtl.UpdateChildScenarios(false);
        }

        /// <summary>
        /// Applies the same license check as the twin set launcher, then asks the model service for
        /// a full map redraw. AssetType is passed as -1, with no specific asset type chosen here.
        /// </summary>
        private void mnuRedrawMap_Click(object sender, EventArgs e)
        {
            if (AssetModule.IsWater())
            {
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Water license.", MessageCategory.Failed, null);
                    return;
                }
            }
            else
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Sewer license.", MessageCategory.Failed, null);
                    return;
                }
            }

            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
            {
                ModelCmdType = ModelCmdType.RedrawAllMap,
                AssetType = -1
            });
        }
        #endregion

        #region Common
        /// <summary>
        /// Returns the current shared instance, or null, without creating one. It suits callers
        /// that must not force the panel into existence.
        /// </summary>
        public static DocWinData ExistingInstance
        {
            get
            {
                return m_pInstance;
            }
        }

        /// <summary>
        /// If no instance exists, the getter constructs one and runs DocWinData_Load on it at once,
        /// so the lazily created panel has its trees initialised. The setter lets other code
        /// replace or clear the shared instance.
        /// </summary>
        public static DocWinData Instance
        {
            get
            {
                if (m_pInstance == null)
                {
                    m_pInstance = new DocWinData();
                    m_pInstance.DocWinData_Load(null, null);
                }
                return m_pInstance;
            }
            set
            {
                m_pInstance = value;
            }
        }

        /// <summary>
        /// Rebuilds the asset tree if the data explorer dock pane is currently loaded.
        /// </summary>
        public static bool TryRefreshAssetTree()
        {
            // The shared field is read once into a local, so the null check and the refresh call
            // act on the same instance.
            var pInstance = m_pInstance;
            return pInstance != null
                && pInstance.RefreshAssetTree();
        }

        /// <summary>
        /// Marshals an asset tree refresh onto the Data Explorer UI thread when needed.
        /// </summary>
        public bool RefreshAssetTree()
        {
            // Every exception is caught and reported as false, so callers only learn whether the
            // refresh was dispatched.
            try
            {
                if (IsDisposed)
                    return false;

                if (InvokeRequired)
                {
                    // Invoke needs a window handle. Without one, the refresh is skipped and false
                    // is returned instead of throwing.
                    if (!IsHandleCreated)
                        return false;

                    // Runs this method again on the UI thread, and there it reaches
                    // UpdateAssetTree. It returns true without checking the result of that inner
                    // call.
                    Invoke((MethodInvoker)(() => RefreshAssetTree()));
                    return true;
                }

                UpdateAssetTree();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Marshals a script tree refresh onto the Data Explorer UI thread when needed.
        /// </summary>
        public bool RefreshScriptTree()
        {
            // Unlike RefreshAssetTree, only InvalidOperationException is turned into false. The
            // value from the UI-thread call is passed back through Invoke.
            try
            {
                if (IsDisposed) return false;
                if (InvokeRequired)
                {
                    if (!IsHandleCreated) return false;
                    return (bool)Invoke((Func<bool>)(() => RefreshScriptTree()));
                }

                m_scriptTree.Refresh();
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Same marshalling pattern as RefreshScriptTree, applied to the notebook controller on the
        /// same tool tree.
        /// </summary>
        public bool RefreshNotebookTree()
        {
            try
            {
                if (IsDisposed) return false;
                if (InvokeRequired)
                {
                    if (!IsHandleCreated) return false;
                    return (bool)Invoke((Func<bool>)(() => RefreshNotebookTree()));
                }

                m_notebookTree.Refresh();
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private readonly ScriptTreeController m_scriptTree;
        private readonly NotebookTreeController m_notebookTree;

        /// <summary>
        /// Sets the shared instance even if another panel already holds it, then initialises the
        /// controls. Instance calls it with null arguments.
        /// </summary>
        public void DocWinData_Load(object sender, EventArgs e)
        {
            m_pInstance = this;

            InitControls();
        }

        private bool InitControls()
        {
            // The tooltip is created on each call and labels the create scenario button as the
            // scenario manager.
            ToolTip pTooltip = new ToolTip();
            pTooltip.SetToolTip(btnCreateScenario, "Scenario Manager");
            InitTree();

            UpdateAssetDataControls();

            return true;
        }

        /// <summary>
        /// Rebinds the selector to an empty model with "Base" as the selected id, empties the
        /// selection tree and the saved selection drop-down, and rebuilds the trees. All of this
        /// happens while m_bProjectClosing is true.
        /// </summary>
        public void ResetWindow()
        {
            m_bProjectClosing = true;
            BindScenarioSelector(ScenarioTreeSelectorModel.Create(null), "Base");
            treeViewSelection.Nodes.Clear();
            btnSaveSelection.DropDownItems.Clear();

            InitTree();
            m_bProjectClosing = false;
        }

        public void UpdateWindow()
        {
            // Does nothing until both the asset service and its registry info exist, so it is safe
            // to call before a project is loaded.
            if (AssetService.GetInstance() == null) return;
            if (AssetService.GetInstance().AssetRegInfo == null) return;

            m_bInit = true;
            m_bNeedModelFilter = false;
            var bWater = AssetService.GetInstance().AssetRegInfo.IsWater();

            // The trees are rebuilt first. Then the asset, selection and scenario controls are
            // refreshed, and finally the stored time step is restored.
            InitTree();
            UpdateAssetDataControls();
            UpdateSelectionControls();
            UpdateScenarioCombo();
            RestoreProjectStatus();

            // The stored ActiveDataTab index may not fit the current tab pages. Any error is
            // ignored, and the tab selection stays as it was.
            try
            {
                tab.SelectedTabPageIndex = AssetService.GetInstance().AssetRegInfo.ActiveDataTab;
            }
            catch (Exception)
            {
                //Ignore any error
            }
            m_bInit = false;
        }

        /// <summary>
        /// A stored ActiveTimeStep of -1 is replaced by 0 in the registry info itself before it is
        /// applied. For example, -1 becomes time step 0, and a stored 3 is passed through
        /// unchanged.
        /// </summary>
        private void RestoreProjectStatus()
        {
            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;

            if (pAssetRegInfo.ActiveTimeStep == -1)
                pAssetRegInfo.ActiveTimeStep = 0;

            SetActiveTimeStep(pAssetRegInfo.ActiveTimeStep);
        }
        #endregion

        /// <summary>
        /// Changing the asset type rebuilds the asset tree directly, on the UI thread where the
        /// event is raised.
        /// </summary>
        private void cmbAssetType_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateAssetTree();
        }
    }
}
