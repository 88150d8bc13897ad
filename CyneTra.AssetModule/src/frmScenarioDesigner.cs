/*
 * Implements the water Scenario Manager dialog: a tree of scenarios rooted at Base, a grid of
 * per-asset-type twin-set choices for the selected scenario, and data-bound query and demand
 * options. Selecting a node runs ReadScenarioInfo, which binds the grid and option controls to
 * that ScenarioInfo. Edits flow back through Validate, through grid and combo change handlers that
 * call ScenarioService.AssignTwinSet, or through toolbar handlers that save the whole list. A
 * second, semantic interface lets an external interaction read a state snapshot, set values and
 * invoke commands, with an owner id and reservation tokens coordinating the modal create dialog.
 * Calls from other threads are marshalled onto the form's thread, commit pending edits first and
 * rebuild the tree afterwards, while the shared _readingScenarioInfo flag keeps rebinding and
 * commits from triggering persistence.
 */
using DevExpress.Charts.Native;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.ArcGISNative;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public partial class frmScenarioDesigner : Form, IScenarioManagerSemanticParent, IScenarioManagerOperationHost
    {
        // Semantic collections expose a stable small page.  Broader scope stays
        // visible as metadata.
        private const int SemanticItemLimit = 100;
        /// <summary>
        /// The launch token is captured before InitializeComponent builds the controls, and two
        /// change handlers that the designer does not attach are wired afterwards.
        /// </summary>
        public frmScenarioDesigner()
        {
            ScenarioManagerSemanticLaunchToken = ScenarioManagerSemanticLaunchScope.CaptureToken();
            InitializeComponent();
            // Both handlers check _readingScenarioInfo, so only user edits reach AssignTwinSet and
            // programmatic rebinding does not.
            gridView1.CellValueChanged += new CellValueChangedEventHandler(gridView1_CellValueChanged);
            cmbDemandTwinSet.SelectedIndexChanged += cmbDemandTwinSet_SelectedIndexChanged;
        }
        /// <summary>
        /// Scenario list passed to Init; the tree, grid, lookups and service calls all use this
        /// same list object, and rename and note edits change its entries in place before
        /// SaveScenarioInfoToDB writes the whole list.
        /// </summary>
        private List<ScenarioInfo> m_pScenarios = null;
        private readonly ScenarioService _scenarioService = new ScenarioService();
        /// <summary>
        /// True while controls are being rebound or edits committed; the demand and grid change
        /// handlers check it so those programmatic changes are not sent to AssignTwinSet.
        /// </summary>
        private bool _readingScenarioInfo;
        /// <summary>
        /// Kept so the next ReadScenarioInfo can unhook the previous CustomRowCellEdit handler and
        /// remove its combo repository items before creating new ones; without this each selection
        /// would add another set.
        /// </summary>
        private CustomRowCellEditEventHandler _alterEditorHandler;
        private RepositoryItemComboBox[] _alterEditors;
        /// <summary>
        /// _semanticCreateChild is the open create dialog, and _semanticCurrentChild is the dialog
        /// that semantic reads, values and commands are forwarded to; both are set in
        /// BeginSemanticChild and cleared in EndSemanticChild.
        /// </summary>
        private frmCreateScenario _semanticCreateChild;
        private Form _semanticCurrentChild;
        /// <summary>
        /// One completion source per open child form, resolved with true when EndSemanticChild
        /// runs; GetScenarioManagerSemanticChildCompletion hands out its Task.
        /// </summary>
        private readonly Dictionary<Form, TaskCompletionSource<bool>> _semanticChildCompletions =
            new Dictionary<Form, TaskCompletionSource<bool>>();
        /// <summary>
        /// The first flag records that a pending open came from a reservation; BeginSemanticChild
        /// moves it into the second, which decides whether releasing the interaction owner also
        /// closes the child.
        /// </summary>
        private bool _semanticChildOpenRequestedByInteraction;
        private bool _semanticActiveChildOwnedByInteraction;
        /// <summary>
        /// Interaction id that owns this dialog; an empty string means no owner.
        /// </summary>
        private string _semanticInteractionOwner = "";
        /// <summary>
        /// Child mode that is reserved but not yet opened (only "create" is accepted); cleared once
        /// the child opens or the attempt ends.
        /// </summary>
        private string _semanticPendingChildMode = "";
        /// <summary>
        /// Mode of the child that is actually open, reported as CreateMode while that child exists.
        /// </summary>
        private string _semanticCreateMode = "";
        /// <summary>
        /// Outstanding reservation token and the interaction that took it; while a token is
        /// outstanding, a plain toolbar Add cannot open the create dialog.
        /// </summary>
        private string _semanticChildOpenReservation = "";
        private string _semanticChildOpenReservationOwner = "";
        /// <summary>
        /// Set only for the duration of InvokeReservedScenarioManagerSemanticChildOpen, so
        /// btnAdd_Click can capture which reservation it is running under.
        /// </summary>
        private string _semanticInvokingChildOpenReservation = "";

        /// <summary>
        /// Asset type id used by the semantic twin-set read and assignment; it starts at Pipe and
        /// changes only through the selectedAssetType value.
        /// </summary>
        private string _semanticSelectedAssetTypeId =
            WaterAlternativeType.Pipe.ToString();
        /// <summary>
        /// Captured once by the constructor and unchanged for the form's lifetime.
        /// </summary>
        public string ScenarioManagerSemanticLaunchToken { get; }

        /// <summary>
        /// Stores the list and builds the tree; it returns false, leaving the form empty, when the
        /// list is null. InitControls runs before PopulateTree so the combos already hold their
        /// items when the first selection binds their Text.
        /// </summary>
        public bool Init(List<ScenarioInfo> pScenarios)
        {
            m_pScenarios = pScenarios;
            if (m_pScenarios == null) return false;
            InitControls();
            PopulateTree();

            return true;
        }


        /// <summary>
        /// Fills the two option combos with a blank first entry, followed by saved query names and
        /// demand-pattern twin-set names, so a scenario with nothing chosen can show an empty
        /// choice. It returns false and leaves both combos untouched when there is no asset
        /// registry.
        /// </summary>
        private bool InitControls()
        {
            AssetRegInfo pAssetReg = Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReg == null) return false;

            cmbSavedQuery.Items.Clear();
            cmbSavedQuery.Items.Add("");
            List<QuerySetInfo> queries = Application.AssetService.GetInstance().GetQuerySetInfos();
            if (queries != null && queries.Count > 0)
            {
                foreach (QuerySetInfo query in queries)
                {
                    cmbSavedQuery.Items.Add(query.Name);
                }
            }

            cmbDemandTwinSet.Items.Clear();
            cmbDemandTwinSet.Items.Add("");
            List<string> sets = Application.AssetService.GetInstance().GetAlternativeList(true, (int)WaterAlternativeType.DemandPattern);
            if (sets != null && sets.Count > 0)
            {
                foreach (string set in sets)
                {
                    // Empty names are skipped because the blank entry is already first.
                    if (String.IsNullOrEmpty(set)) continue;
                    cmbDemandTwinSet.Items.Add(set);
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the tree from m_pScenarios, with Base as the root, scenarios whose parent is
        /// Base beneath it, and AddBranchNodes recursing into their children. The node named after
        /// AssetRegInfo.ActiveScenario gets the " (Current)" suffix and becomes the selection.
        /// </summary>
        private void PopulateTree()
        {
            List<ScenarioInfo> pScenarios = m_pScenarios;
            // With no scenario list the tree is left as it was, without even a Base node.
            if (pScenarios == null) return;

            string sActiveScenario = Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;


            treeScenario.Nodes.Clear();

            TreeNode baseNode = new TreeNode { Name = "Base", Text = "Base" };
            // An empty active scenario counts as Base, the same fallback that
            // ReadScenarioManagerSemanticState reports.
            if (String.IsNullOrEmpty(sActiveScenario) || sActiveScenario.ToUpper() == "BASE")
            {
                baseNode.Text = "Base (Current)";
                treeScenario.SelectedNode = baseNode;
            }
            treeScenario.Nodes.Add(baseNode);

            // Parent names are compared after ToUpper, so a parent stored as "base" still attaches
            // here.
            List<ScenarioInfo> sList = (from p in pScenarios where p.Parenent.ToUpper() == "BASE" select p).ToList();
            // With no top-level scenarios the tree keeps only the Base node, and ExpandAll runs
            // only when branches exist.
            if (sList.Count < 1) return;

            AddBranchNodes(sList, baseNode, sActiveScenario);
            treeScenario.ExpandAll();
        }

        /// <summary>
        /// Adds each scenario under pParentNode and recurses into the scenarios whose parent equals
        /// its name, ignoring case. Node Name holds the bare scenario name for lookups, while Text
        /// shows name, comment and marker. Example: S1 with comment "peak" under Base, S2 under S1
        /// and active "s2" give Base &gt; "S1, peak" &gt; "S2 (Current)", with S2 selected.
        /// </summary>
        private void AddBranchNodes(List<ScenarioInfo> pList, TreeNode pParentNode, string sActiveScenario)
        {
            foreach (ScenarioInfo sInfo in pList)
            {
                string sName = sInfo.Name;
                // An unnamed entry is skipped together with any scenarios parented to it.
                if (String.IsNullOrEmpty(sName)) continue;

                TreeNode node = new TreeNode { Name = sName, Text = sName + (String.IsNullOrWhiteSpace(sInfo.Comment) ? "" : ", " + sInfo.Comment) };
                // Case-insensitive match against the active scenario; an empty active name marks
                // nothing here because Base already carries the marker.
                if (!String.IsNullOrEmpty(sActiveScenario) && sName.ToUpper() == sActiveScenario.ToUpper())
                {
                    node.Text = sName + (String.IsNullOrWhiteSpace(sInfo.Comment) ? "" : ", " + sInfo.Comment) + " (Current)";
                    treeScenario.SelectedNode = node;
                }
                pParentNode.Nodes.Add(node);

                List<ScenarioInfo> branches = (from p in m_pScenarios where p.Parenent.ToUpper() == sName.ToUpper() select p).ToList();
                if (branches == null || branches.Count < 1) continue;

                AddBranchNodes(branches, node, sActiveScenario);
            }
        }

        /// <summary>
        /// Returns the root and all its descendants in depth-first pre-order, each parent before
        /// its children; callers pass Nodes[0], the Base root.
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
        /// Creates a child scenario under the selected node after checking that the parent's model
        /// file exists on disk. The reservation captured at entry is non-empty only when the call
        /// comes through InvokeReservedScenarioManagerSemanticChildOpen. BeginSemanticChild uses it
        /// to decide whether the dialog may open, and the outer finally clears it on every exit
        /// path, including the early returns.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            // Captured at entry so the finally works with the reservation this call started with,
            // even if a nested call changes the field while the modal dialog runs.
            var semanticOpenReservation = _semanticInvokingChildOpenReservation;
            try
            {
            if (treeScenario.SelectedNode == null) return;

            string sParentScenario = treeScenario.SelectedNode.Name;
            if (String.IsNullOrEmpty(sParentScenario))
            {
                Application.ServiceModule.ShowMsg("You need to select a parent scenario in order to create a new one.", MessageCategory.Warning);
                return;
            }

            string sModelPath = Application.AssetService.GetInstance().GetModelPath(sParentScenario, true);
            if (String.IsNullOrEmpty(sModelPath))
            {
                Application.ServiceModule.ShowMsg("Could not find associated model for scenario '" + sParentScenario + "'.", MessageCategory.Warning);
                return;
            }
            if (!File.Exists(sModelPath))
            {
                Application.ServiceModule.ShowMsg("File '" + sModelPath + "' doesn't exist.", MessageCategory.Warning);
                return;
            }

            // GetNextScenarioName proposes a default name from the current list; an empty result
            // cancels without a message.
            string sScenarioName = AssetModule.GetNextScenarioName(m_pScenarios);
            if (String.IsNullOrEmpty(sScenarioName)) return;

            ScenarioInfo scenario = new ScenarioInfo
            {
                Name = sScenarioName,
                Parenent = sParentScenario
            };

            frmCreateScenario frmCreateScenario = new frmCreateScenario();
            // Rename passes the old name in this argument; create passes an empty string.
            if (!frmCreateScenario.Init(scenario, "")) return;

            // Refused when someone else's reservation is outstanding or this call's reservation is
            // no longer current; the outer finally still runs.
            if (!BeginSemanticChild(frmCreateScenario, "create", semanticOpenReservation)) return;
            try
            {
                // ShowDialog blocks until the dialog closes, so the child stays registered as
                // _semanticCurrentChild for that whole time and semantic calls made meanwhile are
                // forwarded to it.
                frmCreateScenario.ShowDialog();

                if (!frmCreateScenario.m_bOK) return;
            }
            finally
            {
                // Runs whether the dialog was confirmed or cancelled, so the completion task
                // resolves and the child fields reset either way.
                EndSemanticChild(frmCreateScenario);
            }

            // Name and Comment are read back from the same ScenarioInfo object that was handed to
            // the dialog.
            var result = _scenarioService.CreateScenario(
                m_pScenarios,
                sParentScenario,
                scenario.Name,
                scenario.Comment);
            // The tree is rebuilt whenever a scenario object came back, even if the result also
            // reports a failure, so a partial creation appears before the warning.
            if (result.Scenario != null)
                RefreshScenarioManagerAfterMutation(sParentScenario);
            if (!result.Success)
            {
                MessageBox.Show(this, result.Message, "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            }
            finally
            {
                CompleteSemanticChildOpenAttempt(semanticOpenReservation);
            }
        }

        /// <summary>
        /// Binds the grid and option controls to the ScenarioInfo whose name matches the selected
        /// node exactly, with case counting; with no match it returns and the previous bindings
        /// remain. The guard flag stays raised for the whole method, so CheckedChanged,
        /// SelectedIndexChanged and CellValueChanged events caused by binding do not write back.
        /// </summary>
        private void ReadScenarioInfo()
        {
            _readingScenarioInfo = true;
            try
            {
            if (treeScenario.SelectedNode == null) return;
            string sScenario = treeScenario.SelectedNode.Name;
            if (String.IsNullOrEmpty(sScenario)) return;

            ScenarioInfo scenario = (from p in m_pScenarios where p.Name == sScenario select p).FirstOrDefault();
            if (scenario == null) return;

            bool bWater = Application.AssetService.GetInstance().AssetRegInfo.IsWater();
            // The alternative list depends on whether the registry is a water one, and the grid
            // shows one row for each returned AlternativeInfo.
            List<AlternativeInfo> alternatives = scenario.GetAlternativeInfos(bWater);
            grid.DataSource = alternatives;
            gridView1.RowHeight = 30;
            gridView1.OptionsView.ShowGroupPanel = false;
            gridView1.Columns[0].Visible = false;
            gridView1.Columns[2].ShowButtonMode = ShowButtonModeEnum.ShowAlways;

            // Removes the previous selection's handler and editors first; without this, every
            // reselection would stack handlers and leave unused repository items in the grid.
            if (_alterEditorHandler != null) gridView1.CustomRowCellEdit -= _alterEditorHandler;
            if (_alterEditors != null)
                foreach (RepositoryItemComboBox oldEditor in _alterEditors)
                    if (oldEditor != null) grid.RepositoryItems.Remove(oldEditor);
            // The array is indexed by the enum's integer value, so it is sized Curve + 1, and any
            // slots below FlowUnit stay null.
            RepositoryItemComboBox[] alterEditor = new RepositoryItemComboBox[(int)WaterAlternativeType.Curve + 1];
            _alterEditors = alterEditor;
            for (WaterAlternativeType type = WaterAlternativeType.FlowUnit; type <= WaterAlternativeType.Curve; type++)
            {
                alterEditor[(int)type] = new RepositoryItemComboBox();
                // Each combo starts with a blank entry so that an assignment can be cleared.
                alterEditor[(int)type].Items.Add("");

                List<string> sets = Application.AssetService.GetInstance().GetAlternativeList(true, (int)type);
                if (sets != null && sets.Count > 0) alterEditor[(int)type].Items.AddRange(sets.ToArray());

                grid.RepositoryItems.Add(alterEditor[(int)type]);
            }
            // Picks each row's combo from that row's Type value, so a row lists only twin sets of
            // its own asset type; the lambda captures this call's array, not the field.
            _alterEditorHandler = (object sender, CustomRowCellEditEventArgs e) =>
            {
                GridView gView = sender as GridView;
                if (e.Column.FieldName == "Name")
                {
                    int assetType = (int)gView.GetRowCellValue(e.RowHandle, "Type");
                    e.RepositoryItem = alterEditor[assetType];
                }
            };
            gridView1.CustomRowCellEdit += _alterEditorHandler;

            // Existing bindings are cleared before new ones are added because a control cannot
            // bind the same property twice; the new bindings target this scenario object and write
            // back when validation runs.
            chkSavedQuery.DataBindings.Clear();
            chkSavedQuery.DataBindings.Add("Checked", scenario, "ApplyQuery");
            cmbSavedQuery.DataBindings.Clear();
            cmbSavedQuery.DataBindings.Add("Text", scenario, "QueryID");
            chkIncludeControlLink.DataBindings.Clear();
            chkIncludeControlLink.DataBindings.Add("Checked", scenario, "QueryIncludeControlLink");


            chkDemandTwinSet.DataBindings.Clear();
            chkDemandTwinSet.DataBindings.Add("Checked", scenario, "ApplyDemand");
            cmbDemandTwinSet.DataBindings.Clear();
            cmbDemandTwinSet.DataBindings.Add("Text", scenario, "DemandSetID");
            }
            finally
            {
                _readingScenarioInfo = false;
            }
        }

        /// <summary>
        /// Rebinds first, then recomputes enabled states from the checkboxes that were just bound.
        /// </summary>
        private void treeScenario_AfterSelect(object sender, TreeViewEventArgs e)
        {
            ReadScenarioInfo();
            CheckControlStatus();
        }

        /// <summary>
        /// Moves the " (Current)" marker to the selected node, asks ScenarioService to select that
        /// scenario natively, and notifies the activation lifetime if one is attached. Because the
        /// strip loop also covers the selected node, clicking twice does not double the suffix.
        /// </summary>
        private void btnMakeCurrent_Click(object sender, EventArgs e)
        {
            if (treeScenario.SelectedNode == null) return;
            string sScenario = treeScenario.SelectedNode.Name;
            if (String.IsNullOrEmpty(sScenario)) return;

            List<TreeNode> nodes = GetAllNodes(treeScenario.Nodes[0]);
            if (nodes == null || nodes.Count == 0) return;

            foreach (TreeNode node in nodes)
            {
                string sText = node.Text;
                if (String.IsNullOrEmpty(sText)) continue;

                // IndexOf > 0 requires the marker to follow some text, which every labelled node
                // has because empty names were skipped when the tree was built.
                if (sText.IndexOf(" (Current)") > 0)
                {
                    sText = sText.Replace(" (Current)", "");
                    node.Text = sText;
                }
            }

            treeScenario.SelectedNode.Text = treeScenario.SelectedNode.Text + " (Current)";

            // When this runs through the semantic makeCurrent command, BeginObservedActivation has
            // already run, so NativeSelectionChanged reports into an observed activation.
            ScenarioService.SelectNativeScenario(sScenario);
            ActivationLifetime?.NativeSelectionChanged();
        }

        /// <summary>
        /// Deletes the selected scenario after a Yes answer, and the prompt names its children too;
        /// No and Cancel both abort, and Base is refused whatever its case. The tree is rebuilt if
        /// any name was deleted, even on a partial failure, selecting the active scenario that the
        /// service reports.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (treeScenario.SelectedNode == null) return;
            string sScenario = treeScenario.SelectedNode.Name;
            if (String.IsNullOrEmpty(sScenario)) return;
            if (sScenario.ToUpper() == "BASE")
            {
                MessageBox.Show(this, "You are not allowed to delete a base scenario.", "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            DialogResult result = MessageBox.Show(this, "Are you sure you want to delete scenario '" + sScenario + "' and its childen?", "Scenario", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (result != DialogResult.Yes) return;

            var deleteResult = _scenarioService.DeleteScenario(m_pScenarios, sScenario);
            if (deleteResult.DeletedScenarioNames.Count > 0)
                RefreshScenarioManagerAfterMutation(deleteResult.ActiveScenario);
            if (!deleteResult.Success)
            {
                MessageBox.Show(this, deleteResult.Message, "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// A double-click with any button other than the right one selects the scenario natively
        /// and closes the dialog, without moving the tree marker as Make Current does; closing
        /// still runs Validate in FormClosing.
        /// </summary>
        private void treeScenario_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right) return;

            if (e.Node == null) return;
            TreeNode node = e.Node;
            if (node == null) return;

            string sScenario = node.Name;
            if (String.IsNullOrEmpty(sScenario)) return;

            ScenarioService.SelectNativeScenario(sScenario);
            ActivationLifetime?.NativeSelectionChanged();
            Close();
        }

        /// <summary>
        /// Opens the model's status report; an empty path returns without a message, while a path
        /// to a missing file shows a warning.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            if (treeScenario.SelectedNode == null) return;
            string sScenario = treeScenario.SelectedNode.Name;
            if (String.IsNullOrEmpty(sScenario)) return;

            string sPath = Application.AssetService.GetInstance().GetModelReportPath(sScenario, true);
            if (String.IsNullOrEmpty(sPath)) return;
            if (!File.Exists(sPath))
            {
                Application.ServiceModule.ShowMsg("Could not find status report file.", MessageCategory.Warning);
                return;
            }

            Application.ModelService.GetInstance().OpenReport(sPath);
        }

        /// <summary>
        /// Subscribed by the designer; it leaves e.Cancel unchanged, so cell editors open normally.
        /// </summary>
        private void gridView1_ShowingEditor(object sender, CancelEventArgs e)
        {
            
        }

        /// <summary>
        /// Builds a new combo for the focused row's asset type on each call, reading
        /// FocusedRowHandle rather than e.RowHandle; the lambda installed by ReadScenarioInfo
        /// reuses cached combos instead.
        /// </summary>
        private void gridView1_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            GridView gView = sender as GridView;
            if (gView.FocusedColumn.FieldName == "Name")
            {
                int assetType = (int)gView.GetRowCellValue(gView.FocusedRowHandle, "Type");

                var alterEditor = new RepositoryItemComboBox();
                alterEditor.Items.Add("");

                List<string> sets = Application.AssetService.GetInstance().GetAlternativeList(true, assetType);
                if (sets != null && sets.Count > 0) alterEditor.Items.AddRange(sets.ToArray());

                e.RepositoryItem = alterEditor;
            }
        }

        /// <summary>
        /// Renames the selected scenario through the create dialog, preloaded with the old name and
        /// comment, then moves its folder and updates the list entry, the tree node, the active
        /// scenario if it was current and the parent link of direct children, before saving the
        /// whole list. This dialog is not registered through BeginSemanticChild, so semantic state
        /// reports no child while it is open.
        /// </summary>
        private void btnRename_Click(object sender, EventArgs e)
        {
            if (m_pScenarios == null || m_pScenarios.Count < 1) return;
            if (treeScenario.SelectedNode == null) return;
            string sName = treeScenario.SelectedNode.Name;
            if (String.IsNullOrEmpty(sName)) return;
            if (sName.ToUpper() == "BASE")
            {
                MessageBox.Show(this, "You are not allowed to rename a base scenario.", "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // This lookup ignores case, unlike the exact match in ReadScenarioInfo.
            ScenarioInfo scenario = (from p in m_pScenarios where p.Name.ToUpper() == sName.ToUpper() select p).FirstOrDefault();
            if (scenario == null)
            {
                MessageBox.Show(this, "Could not find selected scenario's information.", "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string sParenent = "";
            if (treeScenario.SelectedNode.Parent != null)
            {
                sParenent = treeScenario.SelectedNode.Parent.Name;
            }
            // A generated name seeds the dialog; the name the user chooses is read back from
            // info.Name.
            string sNewName = AssetModule.GetNextScenarioName(m_pScenarios);
            if (String.IsNullOrEmpty(sNewName)) return;

            ScenarioInfo info = new ScenarioInfo { Name = sNewName, Parenent = sParenent };
            info.Comment = scenario.Comment;

            // Show Create Scenario UI
            frmCreateScenario frmCrr = new frmCreateScenario();
            if (!frmCrr.Init(info, sName)) return;

            frmCrr.ShowDialog();

            if (!frmCrr.m_bOK) return;

            // Check if name already exists in list
            if (AssetModule.ScenarioExists(m_pScenarios, info.Name) && info.Name.ToUpper() != sName.ToUpper())
            {
                // Reached only for another scenario's name; a change of case alone, such as "S1"
                // to "s1", passes because the uppercase names match.
                MessageBox.Show(this, "Scenario name '" + info.Name + "' has existed.", "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Rename scenario to new name: Change directory name to new scenario name
            string sOldPath = Application.AssetService.GetInstance().GetScenarioPath(sName);
            // Every check up to the directory move leaves the list, the tree and the database
            // untouched.
            if (!Directory.Exists(sOldPath))
            {
                MessageBox.Show(this, "Scenario '" + sName + "'s data hasn't existed.", "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            string sNewPath = Application.AssetService.GetInstance().GetScenarioPath(info.Name);
            try
            {
                // If change scenario's letter case only, no need to change directory name
                if (sNewPath.ToUpper() != sOldPath.ToUpper()) Directory.Move(sOldPath, sNewPath);
            }
            catch
            {
                // Any exception from the move ends the rename here, before the entry, the tree or
                // the database change.
                MessageBox.Show(this, "Failed to rename scenario.", "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Update database
            scenario.Name = info.Name;
            scenario.Comment = info.Comment;
            // The node's Name changes in place, so later lookups, including FindScenarioNode, find
            // the new name without a tree rebuild.
            treeScenario.SelectedNode.Name = info.Name;

            // Check if current node's the current scenario
            string sText = treeScenario.SelectedNode.Text;
            bool bCurrent = false;
            if (!String.IsNullOrEmpty(sText) && sText.IndexOf(" (Current)") > 0)
            {
                // The " (Current)" marker in the old text shows that the renamed scenario was
                // active, so the registry's active name is updated to match.
                Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario = info.Name;
                bCurrent = true;
            }

            // Update treeview
            treeScenario.SelectedNode.Text = info.Name + (String.IsNullOrWhiteSpace(info.Comment) ? "" : ", " + info.Comment);
            if (bCurrent) treeScenario.SelectedNode.Text += " (Current)";

            // Update children scenario
            IEnumerable<ScenarioInfo> children = (from p in m_pScenarios where p.Parenent?.ToUpper() == sName.ToUpper() select p);
            if (children != null)
            {
                foreach (ScenarioInfo child in children)
                {
                    // Children are matched by the old name ignoring case, and the null-conditional
                    // lets entries without a parent fall through; grandchildren are unaffected
                    // because they point at the child names.
                    child.Parenent = info.Name;
                }
            }

            // Persist ScenarioInfo to the bound asset registry.
            Application.AssetService.GetInstance().SaveScenarioInfoToDB(m_pScenarios);

            // The log entry records the old name.
            Application.Logger.AddLog(LogArea.FileGDB, LogAction.Update, "Scenario", sName, "Rename a scenario.");
        }

        /// <summary>
        /// Edits the selected scenario's note in a modal note dialog and saves the whole list only
        /// when Save was chosen and the text differs. Any node works, Base included, provided the
        /// list has an entry with that name, ignoring case.
        /// </summary>
        private void btnEditNote_Click(object sender, EventArgs e)
        {
            if (m_pScenarios == null || m_pScenarios.Count < 1) return;
            if (treeScenario.SelectedNode == null) return;
            string sName = treeScenario.SelectedNode.Name;
            if (String.IsNullOrEmpty(sName)) return;

            ScenarioInfo pSInfo = (from p in m_pScenarios where p.Name.ToUpper() == sName.ToUpper() select p).FirstOrDefault();
            if (pSInfo == null) return;

            frmNote frmNote = new frmNote();
            if (!frmNote.Init(pSInfo.Note)) return;

            frmNote.ShowDialog(this);
            if (!frmNote.m_bSave) return;

            if (pSInfo.Note == frmNote.m_sNote) return;
            pSInfo.Note = frmNote.m_sNote;

            // Update asset registry
            Application.AssetService.GetInstance().SaveScenarioInfoToDB(m_pScenarios);

            Application.Logger.AddLog(LogArea.FileGDB, LogAction.Update, "Scenario", sName, "Edit note.");
        }

        private void toolStrip2_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Validate pushes pending edits from the data-bound option controls into the bound
            // ScenarioInfo, so toolbar actions that save the list see them.
            Validate(); // Must to do this in order to update values right away
        }

        private void frmScenarioDesigner_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The same commit on close, so option edits made just before closing reach the
            // ScenarioInfo in m_pScenarios.
            Validate(); // Must to do this in order to update values right away
        }

        /// <summary>
        /// The query combo and the control-link checkbox follow chkSavedQuery; the demand combo
        /// follows chkDemandTwinSet.
        /// </summary>
        private void CheckControlStatus()
        {
            cmbSavedQuery.Enabled = chkSavedQuery.Checked;
            chkIncludeControlLink.Enabled = chkSavedQuery.Checked;
            cmbDemandTwinSet.Enabled = chkDemandTwinSet.Checked;
        }

        private void chkSavedQuery_CheckedChanged(object sender, EventArgs e)
        {
            CheckControlStatus();
        }

        private void chkDemandTwinSet_CheckedChanged(object sender, EventArgs e)
        {
            CheckControlStatus();
            // Persists only user changes; while ReadScenarioInfo is binding, the flag suppresses
            // the save.
            if (!_readingScenarioInfo) PersistDemandTwinSet();
        }

        private void cmbDemandTwinSet_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Fires only when the list selection changes; text typed without changing the index is
            // not persisted here.
            if (!_readingScenarioInfo) PersistDemandTwinSet();
        }

        /// <summary>
        /// Persists a Name-column change through ScenarioService for the selected scenario,
        /// converting the row's integer Type to its enum name and passing a null cell value as an
        /// empty string. On failure only a warning is shown, and the grid cell keeps the edited
        /// value.
        /// </summary>
        private void gridView1_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (_readingScenarioInfo || e.Column.FieldName != "Name") return;
            var scenario = treeScenario.SelectedNode?.Name ?? "";
            int assetType = Convert.ToInt32(gridView1.GetRowCellValue(
                e.RowHandle,
                "Type"));
            var result = _scenarioService.AssignTwinSet(
                m_pScenarios,
                true,
                scenario,
                ((WaterAlternativeType)assetType).ToString(),
                e.Value?.ToString() ?? "");
            if (!result.Success)
                MessageBox.Show(
                    this,
                    result.Message,
                    "Scenario",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Sends the demand combo's text and the checkbox state together as the DemandPattern
        /// assignment; it does nothing when no node is selected.
        /// </summary>
        private void PersistDemandTwinSet()
        {
            var scenario = treeScenario.SelectedNode?.Name ?? "";
            if (string.IsNullOrEmpty(scenario)) return;
            var result = _scenarioService.AssignTwinSet(
                m_pScenarios,
                true,
                scenario,
                WaterAlternativeType.DemandPattern.ToString(),
                cmbDemandTwinSet.Text ?? "",
                chkDemandTwinSet.Checked);
            if (!result.Success)
                MessageBox.Show(
                    this,
                    result.Message,
                    "Scenario",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Builds the snapshot an external interaction reads: lifecycle, selection, a capped
        /// scenario catalog, asset types, the twin-set assignment for the semantic asset type, and
        /// which actions are available. LifecycleState is tested in the order closed, child,
        /// childPending, parent, so a disposed form reports closed even while it still holds a
        /// child reference.
        /// </summary>
        public ScenarioManagerParentSemanticState ReadScenarioManagerSemanticState()
        {
            var selectedNode = treeScenario.SelectedNode;
            var selectedName = selectedNode?.Name ?? "";
            var activeScenario = Application.AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario;
            // A blank active name is reported as Base, matching how PopulateTree marks Base as
            // current.
            if (string.IsNullOrWhiteSpace(activeScenario)) activeScenario = "Base";
            var child = (_semanticCurrentChild as IScenarioManagerSemanticChild)
                ?.ReadScenarioManagerSemanticState();
            var currentChild = _semanticCurrentChild;
            // Pending means a reservation exists but no child state can be read yet, that is,
            // between ReserveScenarioManagerSemanticChildOpen and BeginSemanticChild.
            var childOpenPending = child == null
                && !string.IsNullOrEmpty(_semanticPendingChildMode);
            // Example: 130 tree nodes give 100 catalog entries, a ScenarioCount of 130 and
            // ScenariosTruncated set to true.
            var catalog = ReadScenarioCatalog(activeScenario);
            // CanMakeCurrent needs no open or pending child, a selected node, an enabled toolbar
            // button and an attached lifetime with no completion pending. CreateMode reports the
            // reserved mode until the child opens, and the open child's mode after that.
            return new ScenarioManagerParentSemanticState
            {
                DomainFamily = "water",
                LifecycleState = IsDisposed
                    ? "closed"
                    : child != null
                    ? "child"
                    : childOpenPending ? "childPending" : "parent",
                ActiveScenario = activeScenario,
                SelectedScenario = selectedName,
                SelectedScenarioParent = selectedNode?.Parent?.Name ?? "",
                SelectedScenarioIsCurrent = string.Equals(
                    selectedName,
                    activeScenario,
                    StringComparison.OrdinalIgnoreCase),
                ScenarioCatalog = catalog.Take(SemanticItemLimit).ToArray(),
                ScenarioCount = catalog.Count,
                ScenariosTruncated = catalog.Count > SemanticItemLimit,
                AssetTypeCatalog = ReadAssetTypeCatalog(),
                SelectedAssetTypeId = _semanticSelectedAssetTypeId,
                TwinSetAssignment = ReadTwinSetAssignment(selectedName, _semanticSelectedAssetTypeId),
                CanMakeCurrent = _semanticCurrentChild == null
                    && !childOpenPending
                    && selectedNode != null
                    && btnMakeCurrent.Enabled
                    && ActivationLifetime != null
                    && !ActivationLifetime.CompletionPending,
                CompletionPending = ActivationLifetime?.SelectionPending == true || ActivationLifetime?.CompletionPending == true,
                LoadedModelConfirmed = ActivationLifetime?.CanReuseCompletion(m_pScenarios, activeScenario) == true,
                CanCreate = !childOpenPending && selectedNode != null,
                CanDelete = !childOpenPending && selectedNode != null
                    && !string.Equals(selectedName, "Base", StringComparison.OrdinalIgnoreCase),
                CreateMode = child == null
                    ? _semanticPendingChildMode
                    : _semanticCreateMode,
                Child = child,
                // A disposed child is not an interaction target, even though a
                // dialog-completion adapter may still retain its object reference.
                ChildIsOpen = currentChild != null
                    && !currentChild.IsDisposed
                    && currentChild.Visible
            };
        }

        /// <summary>
        /// Forwards to the open child when it implements the semantic child interface; otherwise it
        /// handles three element ids and throws for any other.
        /// </summary>
        public void SetScenarioManagerSemanticValue(string elementId, object value)
        {
            if (_semanticCurrentChild is IScenarioManagerSemanticChild child)
            {
                child.SetScenarioManagerSemanticValue(elementId, value);
                return;
            }

            var scenario = value?.ToString() ?? "";
            if (elementId == "selectedScenario")
            {
                // Exact, case-sensitive match on node Name; after selecting the node, the grid and
                // options are rebound here.
                var node = FindScenarioNode(scenario)
                    ?? throw new InvalidOperationException("Scenario was not found.");
                treeScenario.SelectedNode = node;
                ReadScenarioInfo();
                CheckControlStatus();
            }
            else if (elementId == "selectedAssetType")
            {
                // The control presents only canonical ids.  Reject anything else
                // because no source-equivalent labels are safe to infer.
                if (!(Enum.TryParse(scenario, false, out WaterAlternativeType type)
                    && (int)type >= 0 && (int)type <= (int)WaterAlternativeType.DemandPattern
                    && string.Equals(type.ToString(), scenario, StringComparison.Ordinal)))
                    throw new InvalidOperationException("Asset type is not valid for the water Scenario Manager.");
                // Accepted only when the text parses with case counting, lies between 0 and
                // DemandPattern and equals the member's own name. "pipe" fails the parse, and a
                // numeric string parses but a defined member's ToString is its name, so the
                // ordinal comparison rejects it.
                _semanticSelectedAssetTypeId = scenario;
            }
            else if (elementId == "twinSetAssignment")
            {
                // The value is a twin-set name, applied to the selected scenario for
                // _semanticSelectedAssetTypeId.
                SetTwinSetAssignment(scenario);
            }
            else
            {
                throw new InvalidOperationException("Unsupported Scenario Manager element '" + elementId + "'.");
            }
        }

        /// <summary>
        /// makeCurrent is checked before child forwarding, but CanMakeCurrent is false while any
        /// child is open or pending, so the command throws then. Other commands go to an open child
        /// or map to the toolbar handlers.
        /// </summary>
        public void InvokeScenarioManagerSemanticCommand(string command)
        {
            if (command == "makeCurrent")
            {
                // Follow the toolbar's activation path.
                if (!ReadScenarioManagerSemanticState().CanMakeCurrent)
                    throw new InvalidOperationException("Scenario Manager Make Current is not available.");
                // Observation starts before the click handler calls SelectNativeScenario, so the
                // lifetime sees the selection it triggers; CanMakeCurrent has already ensured that
                // ActivationLifetime and the selected node are non-null.
                ActivationLifetime.BeginObservedActivation(treeScenario.SelectedNode.Name, m_pScenarios);
                btnMakeCurrent_Click(btnMakeCurrent, EventArgs.Empty);
                return;
            }
            if (_semanticCurrentChild is IScenarioManagerSemanticChild child)
            {
                child.InvokeScenarioManagerSemanticCommand(command);
                return;
            }
            switch (command)
            {
                case "create":
                    // Runs the Add handler with no reservation, so the dialog opens only when no
                    // token is outstanding, and the call blocks until the modal dialog closes.
                    btnAdd_Click(btnAdd, EventArgs.Empty);
                    break;
                case "delete":
                    btnDelete_Click(btnDelete, EventArgs.Empty);
                    break;
                case "close":
                    Close();
                    break;
                case "refresh":
                    // Rebinds from the list without rebuilding the tree.
                    ReadScenarioInfo();
                    break;
                default:
                    throw new InvalidOperationException("Unsupported Scenario Manager command '" + command + "'.");
            }
        }

        /// <summary>
        /// First step of a reserved open: the caller must be the bound owner, no create dialog may
        /// be open or pending, and only "create" is supported. It returns a new 32-character hex
        /// token, which must be presented to the invoke or cancel method.
        /// </summary>
        public string ReserveScenarioManagerSemanticChildOpen(string interactionId, string command)
        {
            if (_semanticInteractionOwner != interactionId)
                throw new InvalidOperationException("Scenario Manager child open owner is no longer current.");
            if (_semanticCreateChild != null || !string.IsNullOrEmpty(_semanticPendingChildMode))
                throw new InvalidOperationException("A Scenario Manager child is already active or opening.");
            if (command != "create")
                throw new InvalidOperationException("Unsupported Scenario Manager child-open command '" + command + "'.");
            // Recorded so that BeginSemanticChild marks the child as owned by the interaction.
            _semanticChildOpenRequestedByInteraction = true;
            _semanticPendingChildMode = command;
            _semanticChildOpenReservationOwner = interactionId;
            _semanticChildOpenReservation = Guid.NewGuid().ToString("N");
            return _semanticChildOpenReservation;
        }

        /// <summary>
        /// Opens the create dialog under a reservation when owner, reserving interaction, token and
        /// command all match; otherwise it returns false and changes nothing. True means
        /// btnAdd_Click ran, not that a scenario was created, since the handler can return early on
        /// a failed check or a cancel.
        /// </summary>
        public bool InvokeReservedScenarioManagerSemanticChildOpen(
            string interactionId, string reservation, string command)
        {
            if (_semanticInteractionOwner != interactionId
                || _semanticChildOpenReservationOwner != interactionId
                || _semanticChildOpenReservation != reservation
                || _semanticPendingChildMode != command)
                return false;
            // Published for btnAdd_Click to capture at entry, then cleared so that a later plain
            // click runs without a reservation.
            _semanticInvokingChildOpenReservation = reservation;
            try
            {
                btnAdd_Click(btnAdd, EventArgs.Empty);
                return true;
            }
            finally
            {
                _semanticInvokingChildOpenReservation = "";
            }
        }

        /// <summary>
        /// Ignored unless both the reserving interaction and the token match, so a stale caller
        /// cannot cancel a newer reservation.
        /// </summary>
        public void CancelScenarioManagerSemanticChildOpen(
            string interactionId, string reservation)
        {
            if (_semanticChildOpenReservationOwner != interactionId
                || _semanticChildOpenReservation != reservation)
                return;
            CancelPendingSemanticChildOpen();
        }

        /// <summary>
        /// Returns the open child's completion task, which resolves when its dialog ends; with no
        /// child or no registered source, it returns an already completed task.
        /// </summary>
        public Task GetScenarioManagerSemanticChildCompletion()
        {
            return _semanticCurrentChild != null
                && _semanticChildCompletions.TryGetValue(_semanticCurrentChild, out var completion)
                    ? completion.Task
                    : Task.CompletedTask;
        }

        /// <summary>
        /// The first interaction to bind owns the dialog; binding again with the same id is
        /// allowed, and a different id throws until the owner releases.
        /// </summary>
        public void BindScenarioManagerSemanticInteractionOwner(string interactionId)
        {
            if (!string.IsNullOrEmpty(_semanticInteractionOwner)
                && _semanticInteractionOwner != interactionId)
                throw new InvalidOperationException("Scenario Manager dialog is already owned by another interaction.");
            _semanticInteractionOwner = interactionId;
        }

        /// <summary>
        /// A non-owner gets true only when nobody owns the dialog. The owner closes a child it
        /// opened, letting ShowDialog return so btnAdd_Click's finally runs EndSemanticChild,
        /// cancels any outstanding reservation and clears ownership; a child opened from a plain
        /// toolbar click is left open.
        /// </summary>
        public bool ReleaseScenarioManagerSemanticInteractionOwner(string interactionId)
        {
            if (_semanticInteractionOwner != interactionId)
                return string.IsNullOrEmpty(_semanticInteractionOwner);
            var child = _semanticCurrentChild;
            if (child != null && _semanticActiveChildOwnedByInteraction && !child.IsDisposed)
                child.Close();
            if (!string.IsNullOrEmpty(_semanticChildOpenReservationOwner))
                CancelPendingSemanticChildOpen();
            _semanticInteractionOwner = "";
            return true;
        }

        /// <summary>
        /// Registers the create dialog as the current child once CanBeginSemanticChild accepts the
        /// reservation. The reserved mode is consumed, the interaction-request flag becomes
        /// ownership, and a new completion source keyed by the form replaces any earlier one.
        /// </summary>
        private bool BeginSemanticChild(frmCreateScenario child, string mode, string reservation)
        {
            if (!CanBeginSemanticChild(reservation)) return false;
            _semanticCreateMode = mode;
            _semanticPendingChildMode = "";
            _semanticCreateChild = child;
            _semanticCurrentChild = child;
            _semanticActiveChildOwnedByInteraction = _semanticChildOpenRequestedByInteraction;
            _semanticChildOpenRequestedByInteraction = false;
            // RunContinuationsAsynchronously keeps awaiting code from running inline inside
            // EndSemanticChild's TrySetResult, during the Add handler's finally.
            _semanticChildCompletions[child] = new TaskCompletionSource<bool>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            return true;
        }

        /// <summary>
        /// Clears the child fields only if they still refer to this form, so ending an old child
        /// does not wipe a newer one; the completion resolves with true whether the dialog was
        /// confirmed or cancelled.
        /// </summary>
        private void EndSemanticChild(Form child)
        {
            if (ReferenceEquals(_semanticCreateChild, child)) _semanticCreateChild = null;
            if (ReferenceEquals(_semanticCurrentChild, child))
            {
                _semanticCurrentChild = null;
                _semanticCreateMode = "";
                _semanticPendingChildMode = "";
                _semanticActiveChildOwnedByInteraction = false;
            }
            if (_semanticChildCompletions.TryGetValue(child, out var completion))
            {
                _semanticChildCompletions.Remove(child);
                completion.TrySetResult(true);
            }
        }

        /// <summary>
        /// With no reservation (a toolbar click or the semantic create command), the open is
        /// allowed only when no token is outstanding; with one, it must be the current token, and
        /// its reserving interaction must still own the dialog. Example: if owner A reserves token
        /// T, a toolbar click is refused and A's invoke with T is accepted, while a release by A
        /// clears T first.
        /// </summary>
        private bool CanBeginSemanticChild(string reservation)
        {
            return string.IsNullOrEmpty(reservation)
                ? string.IsNullOrEmpty(_semanticChildOpenReservation)
                : _semanticChildOpenReservation == reservation
                    && _semanticChildOpenReservationOwner == _semanticInteractionOwner;
        }

        /// <summary>
        /// Ends an open attempt from btnAdd_Click's finally. A call without a reservation clears
        /// state only when no token is outstanding, so it never discards another interaction's
        /// reservation; a call with one clears state only if that token is still current.
        /// </summary>
        private void CompleteSemanticChildOpenAttempt(string reservation)
        {
            if (string.IsNullOrEmpty(reservation))
            {
                if (!string.IsNullOrEmpty(_semanticChildOpenReservation)) return;
            }
            else if (_semanticChildOpenReservation != reservation)
            {
                return;
            }
            _semanticChildOpenRequestedByInteraction = false;
            _semanticPendingChildMode = "";
            _semanticChildOpenReservation = "";
            _semanticChildOpenReservationOwner = "";
        }

        /// <summary>
        /// Resets the reservation and pending mode without conditions; an already open child and
        /// its ownership are left alone.
        /// </summary>
        private void CancelPendingSemanticChildOpen()
        {
            _semanticChildOpenRequestedByInteraction = false;
            _semanticPendingChildMode = "";
            _semanticChildOpenReservation = "";
            _semanticChildOpenReservationOwner = "";
        }

        /// <summary>
        /// Flattens the tree in pre-order and matches each node to its list entry by name, ignoring
        /// case. Parent comes from the tree parent, then the entry's stored parent, then empty, so
        /// the Base root reports a parent only if the list has an entry named Base; ChildCount
        /// counts direct children only.
        /// </summary>
        private List<ScenarioManagerScenarioSemanticState> ReadScenarioCatalog(string activeScenario)
        {
            // treeScenario contains Base plus the child hierarchy currently loaded
            // by the source dialog; do not enumerate unrelated workspace history.
            var nodes = treeScenario.Nodes.Count > 0
                ? GetAllNodes(treeScenario.Nodes[0])
                : new List<TreeNode>();
            return nodes.Select(node =>
            {
                var scenario = m_pScenarios?.FirstOrDefault(item =>
                    string.Equals(item.Name, node.Name, StringComparison.OrdinalIgnoreCase));
                return new ScenarioManagerScenarioSemanticState
                {
                    Name = node.Name,
                    Parent = node.Parent?.Name ?? scenario?.Parenent ?? "",
                    Comment = scenario?.Comment ?? "",
                    IsCurrent = string.Equals(node.Name, activeScenario, StringComparison.OrdinalIgnoreCase),
                    ChildCount = node.Nodes.Count
                };
            }).ToList();
        }

        /// <summary>
        /// Lists every enum member from FlowUnit through DemandPattern in ascending value order,
        /// taking each caption from an AlternativeInfo built with that type and an empty name.
        /// </summary>
        private static IReadOnlyList<ScenarioManagerAssetTypeSemanticState> ReadAssetTypeCatalog()
        {
            return Enum.GetValues(typeof(WaterAlternativeType)).Cast<WaterAlternativeType>()
                .Where(type => (int)type >= (int)WaterAlternativeType.FlowUnit
                    && (int)type <= (int)WaterAlternativeType.DemandPattern)
                .Select(type => new ScenarioManagerAssetTypeSemanticState
                {
                    TypeId = type.ToString(),
                    Caption = new AlternativeInfo((int)type, "").Caption,
                    Ordinal = (int)type
                })
                .ToArray();
        }

        /// <summary>
        /// Options include the leading blank, so both OptionCount and the 100-item page count it.
        /// Example: 150 twin-set names give 151 options, 100 of them returned, with
        /// OptionsTruncated set to true.
        /// </summary>
        private ScenarioManagerTwinSetAssignmentSemanticState ReadTwinSetAssignment(
            string scenario,
            string typeId)
        {
            var options = ReadTwinSetOptions(typeId);
            return new ScenarioManagerTwinSetAssignmentSemanticState
            {
                TypeId = typeId,
                Value = ReadAssignedTwinSet(scenario, typeId),
                Options = options.Take(SemanticItemLimit).ToArray(),
                OptionCount = options.Count,
                OptionsTruncated = options.Count > SemanticItemLimit
            };
        }

        /// <summary>
        /// Returns only the blank option when the type id does not parse; blank names from the
        /// service are dropped.
        /// </summary>
        private List<string> ReadTwinSetOptions(string typeId)
        {
            var options = new List<string> { "" };
            if (!Enum.TryParse(typeId, false, out WaterAlternativeType type)) return options;
            var names = Application.AssetService.GetInstance().GetAlternativeList(true, (int)type);
            if (names != null) options.AddRange(names.Where(item => !string.IsNullOrEmpty(item)));
            return options;
        }

        /// <summary>
        /// Returns an empty string when the scenario has no list entry or the type id does not
        /// parse; the name match here ignores case.
        /// </summary>
        private string ReadAssignedTwinSet(string scenario, string typeId)
        {
            var info = m_pScenarios?.FirstOrDefault(item =>
                string.Equals(item.Name, scenario, StringComparison.OrdinalIgnoreCase));
            if (info == null || !Enum.TryParse(typeId, false, out WaterAlternativeType type)) return "";
            return ScenarioService.ReadAssignedTwinSet(info, true, (int)type);
        }

        /// <summary>
        /// Uses the selected node and the current semantic asset type. A failed assignment throws
        /// with the service's message; a successful one rebinds and refreshes the grid so it shows
        /// the stored value.
        /// </summary>
        private void SetTwinSetAssignment(string twinSetName)
        {
            // Reuse the source validation/cleanup path; invalid names must not be
            // persisted or made semantically readable.
            var scenario = treeScenario.SelectedNode?.Name ?? "";
            var result = _scenarioService.AssignTwinSet(m_pScenarios, true, scenario,
                _semanticSelectedAssetTypeId, twinSetName);
            if (!result.Success) throw new InvalidOperationException(result.Message);
            ReadScenarioInfo();
            grid.RefreshDataSource();
        }

        public AssetCategory ScenarioManagerAssetCategory => AssetCategory.WaterAsset;
        /// <summary>
        /// Assigned from outside; while it is null, CanMakeCurrent is false and activation
        /// completion resolves to a null observation.
        /// </summary>
        public ScenarioManagerActivationLifetime ActivationLifetime { get; set; }
        public Task<ScenarioActivationObservation> GetScenarioActivationCompletion()
            => ActivationLifetime?.Completion ?? Task.FromResult<ScenarioActivationObservation>(null);

        /// <summary>
        /// Runs the reader on the form's thread against m_pScenarios without committing control
        /// edits first, unlike ReadLiveScenarioCatalog, and throws when the list is absent.
        /// </summary>
        public TResult ReadScenarioCatalogSnapshot<TResult>(Func<List<ScenarioInfo>, TResult> reader)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));
            return InvokeOnScenarioManagerThread(() => reader(
                m_pScenarios ?? throw new InvalidOperationException("Scenario catalog is not available.")));
        }

        /// <summary>
        /// Commits grid and bound-control edits before the reader sees the list, so the list
        /// matches what is on screen.
        /// </summary>
        public TResult ReadLiveScenarioCatalog<TResult>(Func<List<ScenarioInfo>, TResult> reader)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));
            return InvokeOnScenarioManagerThread(() =>
            {
                CommitPendingScenarioManagerEdits();
                return reader(m_pScenarios
                    ?? throw new InvalidOperationException("Scenario catalog is not available."));
            });
        }

        /// <summary>
        /// Commits pending edits, runs the operation on the live list, and rebuilds the tree
        /// afterwards even when the operation throws, reselecting the previously selected node if a
        /// node with exactly that name still exists.
        /// </summary>
        public TResult ExecuteLiveScenarioOperation<TResult>(
            Func<List<ScenarioInfo>, TResult> operation)
        {
            if (operation == null) throw new ArgumentNullException(nameof(operation));
            return InvokeOnScenarioManagerThread(() =>
            {
                // Dependent domain APIs read the bound snapshot, not WinForms
                // control state, so commit the source dialog edit before use.
                CommitPendingScenarioManagerEdits();
                var preferred = treeScenario.SelectedNode?.Name ?? "";
                try
                {
                    return operation(m_pScenarios
                        ?? throw new InvalidOperationException("Scenario catalog is not available."));
                }
                finally
                {
                    RefreshScenarioManagerAfterMutation(preferred);
                }
            });
        }

        /// <summary>
        /// Throws once the form is disposed; otherwise it runs the action synchronously, through
        /// Control.Invoke when called from another thread, and returns its result.
        /// </summary>
        private TResult InvokeOnScenarioManagerThread<TResult>(Func<TResult> action)
        {
            if (IsDisposed) throw new InvalidOperationException("Scenario Manager is closed.");
            return InvokeRequired ? (TResult)Invoke(action) : action();
        }

        /// <summary>
        /// Posts the active grid editor, ends the current row edit and validates the bound controls
        /// while the guard flag is set, so the change handlers skip their AssignTwinSet calls for
        /// these committed values. The previous flag value is restored rather than cleared, which
        /// keeps the guard in place for a caller that had already set it.
        /// </summary>
        private void CommitPendingScenarioManagerEdits()
        {
            bool readingBefore = _readingScenarioInfo;
            _readingScenarioInfo = true;
            try
            {
                gridView1.PostEditor();
                gridView1.UpdateCurrentRow();
                Validate();
            }
            finally { _readingScenarioInfo = readingBefore; }
        }

        /// <summary>
        /// Rebuilds the tree, then selects the preferred node if its name matches exactly;
        /// otherwise the selection PopulateTree made stands, and if there is none the Base root is
        /// chosen. Rebinding and control states follow so the grid and options match the new
        /// selection.
        /// </summary>
        private void RefreshScenarioManagerAfterMutation(string preferredScenario)
        {
            PopulateTree();
            var node = FindScenarioNode(preferredScenario);
            if (node != null) treeScenario.SelectedNode = node;
            if (treeScenario.SelectedNode == null && treeScenario.Nodes.Count > 0)
                treeScenario.SelectedNode = treeScenario.Nodes[0];
            ReadScenarioInfo();
            CheckControlStatus();
            grid.RefreshDataSource();
        }

        /// <summary>
        /// Exact, case-sensitive search over the whole tree; it returns null for an empty tree or
        /// no match, and SingleOrDefault throws if two nodes share the name.
        /// </summary>
        private TreeNode FindScenarioNode(string scenario)
        {
            if (treeScenario.Nodes.Count == 0) return null;
            return GetAllNodes(treeScenario.Nodes[0]).SingleOrDefault(node =>
                string.Equals(node.Name, scenario, StringComparison.Ordinal));
        }
    }
}
