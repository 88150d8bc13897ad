/*
 * Hosts a WinForms scenario manager for a sewer or stormwater model. It shows a tree of scenarios
 * rooted at Base, a grid of twin-set assignments per asset type, and option controls bound to the
 * selected ScenarioInfo. Init stores the shared scenario list, fills the combo lists and builds
 * the tree. Each selection change runs ReadScenarioInfo, which rebinds the grid and controls to
 * that scenario, while edits are written back through ScenarioService and AssetService. The form
 * also serves an external interaction that reads a state snapshot, sets values and invokes
 * commands on the UI thread. Opening the create dialog on that path follows a reserve, invoke and
 * end sequence kept in shared fields and a per-dialog completion task.
 */
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using TelraTec.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// Acts as the semantic parent (state reads, value sets, commands and child-open reservations)
    /// and as the operation host, whose catalog reads and mutations all run on the UI thread.
    /// </summary>
    public class frmSWMMScenarioDesigner : Form, IScenarioManagerSemanticParent, IScenarioManagerOperationHost
    {
        /// <summary>
        /// Cap on items returned in semantic state lists. For example, with 130 scenarios the
        /// catalog holds the first 100 in tree order, ScenarioCount is 130 and ScenariosTruncated
        /// is true.
        /// </summary>
        private const int SemanticItemLimit = 100;
        private readonly ScenarioService _scenarioService = new ScenarioService();
        private List<ScenarioInfo> m_pScenarios;
        /// <summary>
        /// True while ReadScenarioInfo or CommitPendingScenarioManagerEdits runs. The change
        /// handlers check it so that values written by binding or by posted edits do not call
        /// AssignTwinSet.
        /// </summary>
        private bool _readingScenarioInfo;
        /// <summary>
        /// Kept so the next ReadScenarioInfo can detach the previous lambda before attaching a new
        /// one, leaving one CustomRowCellEdit handler at a time.
        /// </summary>
        private CustomRowCellEditEventHandler _alterEditorHandler;
        /// <summary>
        /// Combo editors built by the last ReadScenarioInfo, indexed by type code, and removed from
        /// grid.RepositoryItems before new ones are built.
        /// </summary>
        private RepositoryItemComboBox[] _alterEditors;
        /// <summary>
        /// One completion source per open child dialog. EndSemanticChild completes and removes it,
        /// and GetScenarioManagerSemanticChildCompletion hands its task to callers waiting for the
        /// dialog to close.
        /// </summary>
        private readonly Dictionary<Form, TaskCompletionSource<bool>> _semanticChildCompletions =
            new Dictionary<Form, TaskCompletionSource<bool>>();
        /// <summary>
        /// _semanticCreateChild tracks the create dialog and _semanticCurrentChild the child that
        /// receives semantic reads, values and commands. Both are set in BeginSemanticChild and
        /// cleared in EndSemanticChild.
        /// </summary>
        private frmCreateScenario _semanticCreateChild;
        private Form _semanticCurrentChild;
        /// <summary>
        /// Id of the interaction that owns the dialog, empty when unowned. Set by
        /// BindScenarioManagerSemanticInteractionOwner and cleared by
        /// ReleaseScenarioManagerSemanticInteractionOwner.
        /// </summary>
        private string _semanticInteractionOwner = "";
        /// <summary>
        /// Child mode that has been reserved but not yet opened; only "create" is accepted. A
        /// non-empty value with no child state is reported as the childPending lifecycle state.
        /// </summary>
        private string _semanticPendingChildMode = "";
        /// <summary>
        /// Whether the pending open came from a reservation. It is copied into
        /// _semanticActiveChildOwnedByInteraction when the child begins, so releasing the owner
        /// closes only dialogs the interaction opened.
        /// </summary>
        private bool _semanticChildOpenRequestedByInteraction;
        private bool _semanticActiveChildOwnedByInteraction;
        private string _semanticCreateMode = "";
        /// <summary>
        /// Reservation token from ReserveScenarioManagerSemanticChildOpen and the id that made it.
        /// While a token is outstanding, a plain button click cannot begin a child dialog.
        /// </summary>
        private string _semanticChildOpenReservation = "";
        private string _semanticChildOpenReservationOwner = "";
        /// <summary>
        /// Token being invoked right now. btnAdd_Click reads it on entry to tell a reserved open
        /// from a user click, for which this field is empty.
        /// </summary>
        private string _semanticInvokingChildOpenReservation = "";
        /// <summary>
        /// Asset type, stored as its enum name, whose twin set is read and assigned through the
        /// semantic interface; defaults to Conduit.
        /// </summary>
        private string _semanticSelectedAssetTypeId = SewerAlternativeType.Conduit.ToString();
        /// <summary>
        /// Stays Sewer unless Init finds the registry category to be Sewer or Stormwater.
        /// </summary>
        private AssetCategory _scenarioManagerAssetCategory = AssetCategory.Sewer;
        public frmSWMMScenarioDesigner()
        {
            // The launch token is captured before the controls are built and is exposed read-only
            // through ScenarioManagerSemanticLaunchToken.
            ScenarioManagerSemanticLaunchToken = ScenarioManagerSemanticLaunchScope.CaptureToken();
            InitializeComponent();
            // These two handlers are attached here rather than in InitializeComponent. Both
            // persist edits and are muted by _readingScenarioInfo.
            gridView1.CellValueChanged += gridView1_CellValueChanged;
            cmbDemandTwinSet.SelectedIndexChanged += cmbDemandTwinSet_SelectedIndexChanged;
        }

        public string ScenarioManagerSemanticLaunchToken { get; }

        #region Function
        /// <summary>
        /// Returns false and leaves the form untouched when the list is null. Otherwise it keeps a
        /// reference to the caller's list, so renames and note edits change that list's items in
        /// place.
        /// </summary>
        public bool Init(List<ScenarioInfo> pScenarios)
        {
            m_pScenarios = pScenarios;

            if (m_pScenarios == null)
                return false;

            // The null-conditional chain means a missing service or registry leaves the Sewer
            // default in place. Any category other than Sewer or Stormwater is ignored the same
            // way.
            var category = AssetService.GetInstance()?.AssetRegInfo?.AssetCategory;
            if (category is AssetCategory.Sewer or AssetCategory.Stormwater)
                _scenarioManagerAssetCategory = category.Value;

            // InitControls fills the combo lists that ReadScenarioInfo later binds to.
            // PopulateTree then builds the tree and marks the active scenario.
            InitControls();

            PopulateTree();

            return true;
        }

        private bool InitControls()
        {
            // Returns false before touching any list when the registry is missing; the combos then
            // keep their designer contents.
            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return false;

            #region Saved Query

            cmbSavedQuery.Items.Clear();
            // The leading empty item lets a scenario hold no saved query. Query set names follow
            // in the order returned.
            cmbSavedQuery.Items.Add("");
            var m_existQuerySetInfo = AssetService.GetInstance().GetQuerySetInfos();
            if (m_existQuerySetInfo != null && m_existQuerySetInfo.Count > 0)
            {
                foreach (var qinfo in m_existQuerySetInfo)
                {
                    this.cmbSavedQuery.Items.Add(qinfo.Name);
                }
            }
            #endregion

            cmbDemandTwinSet.Items.Clear();
            // Same layout for demand twin sets: an empty first entry, then each non-empty
            // alternative name of type Demand_By_Nodes.
            cmbDemandTwinSet.Items.Add("");

            var existDemandSetAssigns = AssetService.GetInstance().GetAlternativeList(false, (int)SewerAlternativeType.Demand_By_Nodes);
            if (existDemandSetAssigns != null && existDemandSetAssigns.Count > 0)
            {
                foreach (var demandAssign in existDemandSetAssigns)
                {
                    if (string.IsNullOrEmpty(demandAssign))
                        continue;
                    this.cmbDemandTwinSet.Items.Add(demandAssign);
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the tree from m_pScenarios. Base is always the root, and each scenario is
        /// nested under the node whose name matches its parent, compared ignoring case. The active
        /// scenario's node gets the " (Current)" suffix and is selected; an empty active scenario,
        /// or "BASE" in any case, marks Base instead.
        /// </summary>
        private void PopulateTree()
        {
            var pList = m_pScenarios;
            if (pList == null)
                return;

            string sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            this.treeScenario.Nodes.Clear();

            //BASE
            var pBaseNode = new TreeNode();
            pBaseNode.Name = "Base";
            pBaseNode.Text = "Base";
            if (string.IsNullOrEmpty(sActiveScenario) || sActiveScenario.ToUpper() == "BASE")
            {
                pBaseNode.Text = "Base (Current)";
                treeScenario.SelectedNode = pBaseNode;
            }
            treeScenario.Nodes.Add(pBaseNode);

            #region Branch

            // Only scenarios whose parent is BASE, in any case, hang directly under the root. When
            // there are none, the method returns before ExpandAll, leaving just Base.
            var pBranchList = pList.Where(p => p.Parenent.ToUpper() == "BASE").ToList();
            if (pBranchList.Count < 1)
                return;

            //Add all branch nodes
            AddBranchNodes(pBranchList, pBaseNode, sActiveScenario);
            #endregion
            this.treeScenario.ExpandAll();
        }

        /// <summary>
        /// Adds each named scenario under pParentNode, then recurses into its children, which are
        /// looked up in the whole m_pScenarios list rather than in pList. Node text is the name
        /// plus ", comment" when a comment exists; for example, Name "S2", Comment "wet" and active
        /// "s2" give "S2, wet (Current)". Entries without a name are skipped, along with any
        /// children that would hang under them.
        /// </summary>
        private void AddBranchNodes(List<ScenarioInfo> pList, TreeNode pParentNode, string sActiveScenario)
        {
            foreach (var item in pList)
            {
                string sName = item.Name;
                if (string.IsNullOrEmpty(sName))
                    continue;

                var pNode = new TreeNode();
                pNode.Name = sName;
                pNode.Text = sName + (string.IsNullOrWhiteSpace(item.Comment) ? "" : ", " + item.Comment);

                if (!string.IsNullOrEmpty(sActiveScenario) && sName.ToUpper() == sActiveScenario.ToUpper())
                {
                    pNode.Text = sName + (string.IsNullOrWhiteSpace(item.Comment) ? "" : ", " + item.Comment) + " (Current)";
                    this.treeScenario.SelectedNode = pNode;
                }

                pParentNode.Nodes.Add(pNode);

                var pSubList = m_pScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();
                if (pSubList == null || pSubList.Count < 1)
                    continue;

                AddBranchNodes(pSubList, pNode, sActiveScenario);
            }
        }

        /// <summary>
        /// Pre-order walk in which each node precedes its subtree. For Base with children A
        /// (holding A1) and B, the result is Base, A, A1, B. Run All, the semantic catalog and
        /// FindScenarioNode all use this order.
        /// </summary>
        private List<TreeNode> GetAllNodes(TreeNode root)
        {
            List<TreeNode> list = new List<TreeNode>();
            list.Add(root);

            foreach (TreeNode node in root.Nodes)
            {
                list.AddRange(GetAllNodes(node));
            }

            return list;
        }

        /// <summary>
        /// Creates a child of the selected scenario. The reservation is read once on entry: on the
        /// semantic path it is the invoked token, and for a user click it is empty. The outer
        /// finally always settles the open attempt for that token, even after an early return.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            var semanticReservation = _semanticInvokingChildOpenReservation;
            try
            {
                if (this.treeScenario.SelectedNode == null)
                    return;
                var sParentName = treeScenario.SelectedNode.Name;
                if (string.IsNullOrEmpty(sParentName))
                {
                    ServiceModule.ShowMsg("You need to select a parent scenario in order to create a new one.", MessageCategory.Error);
                    return;
                }

                // The parent's model file must exist before a child can be created from it. Each
                // failed check shows a message and returns.
                var sModelPath = AssetService.GetInstance().GetModelPath(sParentName, true);
                if (string.IsNullOrEmpty(sModelPath))
                {
                    ServiceModule.ShowMsg("Could not find associated model for scenario '" + sParentName + "'.", MessageCategory.Error);
                    return;
                }
                if (!File.Exists(sModelPath))
                {
                    ServiceModule.ShowMsg("File '" + sModelPath + "' doesn't exist.", MessageCategory.Error);
                    return;
                }

                // Proposes the next free scenario name; an empty result stops without a message.
                string sNextName = AssetModule.GetNextScenarioName(m_pScenarios);
                if (string.IsNullOrEmpty(sNextName))
                    return;

                var pInfo = new ScenarioInfo()
                {
                    Name = sNextName,
                    Parenent = sParentName,
                };

                frmCreateScenario frm = new frmCreateScenario();
                if (!frm.Init(pInfo, ""))
                    return;
                // BeginSemanticChild refuses when the reservation does not match the outstanding
                // one, for instance a user click while an interaction holds a reservation. The
                // dialog is then never shown.
                if (!BeginSemanticChild(frm, "create", semanticReservation))
                    return;
                // ShowDialog is modal, so the child stays registered for as long as it is open.
                // The finally clears that state and completes its task even if the dialog throws.
                try
                {
                    frm.ShowDialog();
                    if (!frm.m_bOK)
                        return;
                }
                finally
                {
                    EndSemanticChild(frm);
                }

                // The scenario is created with the name and comment read from pInfo after the
                // dialog closes. The tree is refreshed with the parent preferred whenever a
                // scenario object came back, even if Success is false. Any warning is shown after
                // the refresh.
                var createResult = _scenarioService.CreateScenario(m_pScenarios, sParentName, pInfo.Name, pInfo.Comment);
                if (createResult.Scenario != null)
                    RefreshScenarioManagerAfterMutation(sParentName);
                if (!createResult.Success)
                {
                    MessageBox.Show(this, createResult.Message, "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            finally
            {
                CompleteSemanticChildOpenAttempt(semanticReservation);
            }
        }

        /// <summary>
        /// Binds the grid and option controls to the selected scenario, matching its name exactly
        /// (case-sensitive). With no selection or no matching entry, the previous bindings stay as
        /// they are. The flag set around the work keeps the change handlers from persisting values
        /// that binding itself writes into the controls.
        /// </summary>
        private void ReadScenarioInfo()
        {
            if (this.treeScenario.SelectedNode == null)
                return;
            var sScenario = treeScenario.SelectedNode.Name;
            if (string.IsNullOrEmpty(sScenario))
                return;

            var pInfo = m_pScenarios.FirstOrDefault(p => p.Name == sScenario);
            if (pInfo == null)
                return;

            _readingScenarioInfo = true;
            try
            {
            bool IsWater = AssetService.GetInstance().AssetRegInfo.IsWater();

            // The alternative list depends on whether the registry is a water one. The grid's
            // first column is then hidden, and the third shows its button only in the focused
            // cell.
            this.grid.DataSource = pInfo.GetAlternativeInfos(IsWater);

            this.gridView1.RowHeight = 30;
            this.gridView1.OptionsView.ShowGroupPanel = false;

            gridView1.Columns[0].Visible = false;
            gridView1.Columns[2].ShowButtonMode = ShowButtonModeEnum.ShowForFocusedCell;

            // Editors from the previous call are removed first, so repeated selections do not pile
            // up repository items.
            if (_alterEditors != null)
                foreach (var oldEditor in _alterEditors)
                    grid.RepositoryItems.Remove(oldEditor);
            // Builds one combo editor per type code from 0 up to, but not including,
            // Demand_By_Nodes. Each editor starts with an empty item followed by the names
            // GetAlternativeList returns for that code.
            RepositoryItemComboBox[] alterEditor = new RepositoryItemComboBox[(int)SewerAlternativeType.Demand_By_Nodes];
            _alterEditors = alterEditor;
            for (var k = default(SewerAlternativeType); k < SewerAlternativeType.Demand_By_Nodes; k++)
            {
                alterEditor[(int)k] = new RepositoryItemComboBox();
                alterEditor[(int)k].Items.Add("");
                var list = AssetService.GetInstance().GetAlternativeList(true, (int)k);
                if (list != null && list.Count > 0)
                {
                    alterEditor[(int)k].Items.AddRange(list.ToArray());
                }
                grid.RepositoryItems.Add(alterEditor[(int)k]);
            }
            // 5. 注册自定义事件
            gridView1.CustomRowCellEdit -= _alterEditorHandler;
            // Detaching the old handler before attaching this one keeps exactly one live. The
            // lambda captures this call's array and gives the Name cell the editor at the row's
            // Type code, so a row of type 2 edits with alterEditor[2].
            _alterEditorHandler = (sender, e) => {
                var view = sender as GridView;
                if (e.Column.FieldName == "Name")
                {
                    var row = (int)view.GetRowCellValue(e.RowHandle, "Type");
                    e.RepositoryItem = alterEditor[row];
                }
            };
            gridView1.CustomRowCellEdit += _alterEditorHandler;

            // Each control's bindings are cleared before adding, since WinForms rejects a second
            // binding of the same property. The checkboxes and combos then read and write
            // ApplyQuery, QueryID, QueryIncludeControlLink, ApplyDemand and DemandSetID on pInfo.
            chkSavedQuery.DataBindings.Clear();
            chkSavedQuery.DataBindings.Add("Checked", pInfo, "ApplyQuery");

            cmbSavedQuery.DataBindings.Clear();
            cmbSavedQuery.DataBindings.Add("Text", pInfo, "QueryID");

            chkIncludeControlLink.DataBindings.Clear();
            chkIncludeControlLink.DataBindings.Add("Checked", pInfo, "QueryIncludeControlLink");

            chkDemandTwinSet.DataBindings.Clear();
            chkDemandTwinSet.DataBindings.Add("Checked", pInfo, "ApplyDemand");

            cmbDemandTwinSet.DataBindings.Clear();
            cmbDemandTwinSet.DataBindings.Add("Text", pInfo, "DemandSetID");
            }
            finally
            {
                _readingScenarioInfo = false;
            }
        }

        /// <summary>
        /// Rebinding comes before CheckControlStatus so the enabled states reflect the newly bound
        /// checkbox values.
        /// </summary>
        private void treeScenario_AfterSelect(object sender, TreeViewEventArgs e)
        {
            ReadScenarioInfo();

            CheckControlStatus();
        }

        /// <summary>
        /// Moves the " (Current)" marker: it is removed from every node, then appended to the
        /// selected one, before the native scenario is switched and the activation lifetime, if
        /// any, is notified. The marker is stripped only when it does not start the text (index
        /// above 0).
        /// </summary>
        private void btnMakeCurrent_Click(object sender, EventArgs e)
        {
            if (treeScenario.SelectedNode == null)
                return;
            var sScenario = treeScenario.SelectedNode.Name;
            if (string.IsNullOrEmpty(sScenario))
                return;

            var pNodes = GetAllNodes(treeScenario.Nodes[0]);
            if (pNodes == null || pNodes.Count == 0)
                return;

            foreach (TreeNode item in pNodes)
            {
                string text = item.Text;
                if (string.IsNullOrEmpty(text))
                    continue;

                int idx = text.IndexOf(" (Current)");
                if (idx > 0)
                {
                    text = text.Replace(" (Current)", "");
                    item.Text = text;
                }
            }
            treeScenario.SelectedNode.Text = treeScenario.SelectedNode.Text + " (Current)";
            ScenarioService.SelectNativeScenario(sScenario);
            ActivationLifetime?.NativeSelectionChanged();
        }

        /// <summary>
        /// Deletes the selected scenario and its descendants after confirmation; Base, compared
        /// ignoring case, is refused. The tree is rebuilt whenever any name was deleted, selecting
        /// the active scenario the service reports. The failure message is shown afterwards, so
        /// scenarios deleted before a failure still leave the tree.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (treeScenario.SelectedNode == null)
                return;
            var sScenario = treeScenario.SelectedNode.Name;
            if (string.IsNullOrEmpty(sScenario))
                return;

            if (sScenario.ToUpper() == "BASE")
            {
                MessageBox.Show(this, "You are not allowed to delete a base scenario.", "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var res = MessageBox.Show(this, "Are you sure you want to delete scenario '" + sScenario + "' and its childen?", "Scenario", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (res != DialogResult.Yes)
                return;

            var deleteResult = _scenarioService.DeleteScenario(m_pScenarios, sScenario);
            if (deleteResult.DeletedScenarioNames.Count > 0)
                RefreshScenarioManagerAfterMutation(deleteResult.ActiveScenario);
            if (!deleteResult.Success)
            {
                MessageBox.Show(this, deleteResult.Message, "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// A double-click with any button but the right one activates the clicked scenario and
        /// closes the form.
        /// </summary>
        private void treeScenario_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                return;
            if (e.Node == null)
                return;
            var pNode = e.Node;
            if (pNode == null)
                return;

            var sScenario = pNode.Name;
            if (string.IsNullOrEmpty(sScenario))
                return;

            ScenarioService.SelectNativeScenario(sScenario);
            ActivationLifetime?.NativeSelectionChanged();
            this.Close();
        }

        /// <summary>
        /// Each scenario is run by switching ActiveScenario to it in turn, in GetAllNodes order
        /// starting with Base, with one WKID fetched beforehand. The original active scenario and
        /// its twin are restored afterwards, also after an error. The early return inside the try happens only
        /// before any switch.
        /// </summary>
        private async void btnRunAll_Click(object sender, EventArgs e)
        {
            var pResult = MessageBox.Show("Do you want to run all scenarios?", "Scenario",
                MessageBoxButtons.YesNo);
            if (pResult != DialogResult.Yes)
                return;

            // Validation runs only when a model is loaded; a failure shows its message and nothing
            // is run.
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo != null)
            {
                string sErrMsg = "";
                if (!pModelInfo.ValidateModel(ref sErrMsg))
                {
                    ServiceModule.ShowMsg(sErrMsg, MessageCategory.Error);
                    return;
                }
            }

            // The active scenario and the loaded model are saved here so they can be put back
            // after the loop.
            var sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            var pActiveModel = ModelService.GetInstance().SWMMModelInfo;

            try
            {
                // The spatial reference WKID is fetched once and passed as DataObject to every run
                // command.
                int nWkid = await GISTools.GetSpatialReferenceWkidAsync();

                var pNodes = GetAllNodes(treeScenario.Nodes[0]);
                if (pNodes == null || pNodes.Count == 0)
                    return;
                foreach (var item in pNodes)
                {
                    string sScenario = item.Name;
                    if (string.IsNullOrEmpty(sScenario))
                        continue;

                    AssetService.GetInstance().AssetRegInfo.ActiveScenario = sScenario;
                    // The scenario's own twin is run, and its run is finished before the next
                    // scenario is made active.
                    ModelService.GetInstance().SWMMModelInfo = AssetService.GetInstance().OpenSWMMModelInfo(sScenario);

                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Model_Run, DataObject = nWkid });
                    // Polls every 50 ms until the native worker is idle. Awaiting keeps the UI
                    // responsive while runs proceed one at a time.
                    while (ModelService.GetInstance().NativeWork.IsBusy)
                        await Task.Delay(50);
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }

            AssetService.GetInstance().AssetRegInfo.ActiveScenario = sActiveScenario;
            ModelService.GetInstance().SWMMModelInfo = pActiveModel;
        }

        /// <summary>
        /// Opens the selected scenario's status report. An empty path stops without a message; a
        /// path to a missing file shows an error.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            if (treeScenario.SelectedNode == null)
                return;
            var sScenario = treeScenario.SelectedNode.Name;
            if (string.IsNullOrEmpty(sScenario))
                return;

            var sReportPath = AssetService.GetInstance().GetModelReportPath(sScenario, true);
            if (string.IsNullOrEmpty(sReportPath))
                return;

            if (!File.Exists(sReportPath))
            {
                ServiceModule.ShowMsg("Could not find status report file.", MessageCategory.Error);
                return;
            }

            ModelService.GetInstance().OpenReport(sReportPath);
        }

        private void gridView1_ShowingEditor(object sender, CancelEventArgs e)
        {

        }

        private void gridView1_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            GridView view = sender as GridView;
            if (view.FocusedColumn.FieldName == "Name")
            {
                var row = (int)view.GetRowCellValue(view.FocusedRowHandle, "Type");
                RepositoryItemComboBox Item1 = new RepositoryItemComboBox();
                Item1.Items.Add("");
                var pAlternativeList = AssetService.GetInstance().GetAlternativeList(true, row);
                if (pAlternativeList != null && pAlternativeList.Count > 0)
                {
                    Item1.Items.AddRange(pAlternativeList.ToArray());
                }

                e.RepositoryItem = Item1;
            }
        }

        private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {

        }


        /// <summary>
        /// Renames the selected scenario, optionally changing its comment, through the create
        /// dialog; Base is refused. The dialog is seeded with a fresh next name and the old
        /// comment, with the old name passed as its second argument. The new name and comment are
        /// read back from pInfo2.
        /// </summary>
        private void btnRename_Click(object sender, EventArgs e)
        {
            if (m_pScenarios == null || m_pScenarios.Count < 1)
                return;
            if (treeScenario.SelectedNode == null)
                return;
            var sName = treeScenario.SelectedNode.Name;
            if (string.IsNullOrEmpty(sName))
                return;

            if (sName.ToUpper() == "BASE")
            {
                MessageBox.Show(this, "You are not allowed to rename a base scenario.", "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var pInfo = m_pScenarios.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
            if (pInfo == null)
            {
                MessageBox.Show(this, "Could not find selected scenario's information.", "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string sParentName = "";
            if (treeScenario.SelectedNode.Parent != null)
            {
                sParentName = treeScenario.SelectedNode.Parent.Name;
            }

            string sNextName = AssetModule.GetNextScenarioName(m_pScenarios);
            if (string.IsNullOrEmpty(sNextName))
                return;

            ScenarioInfo pInfo2 = new ScenarioInfo()
            {
                Name = sNextName,
                Parenent = sParentName,
            };
            pInfo2.Comment = pInfo.Comment;

            frmCreateScenario frm = new frmCreateScenario();
            if (!frm.Init(pInfo2, sName))
                return;
            frm.ShowDialog();
            if (!frm.m_bOK)
                return;
            // A name already in the catalog is refused unless it equals the old name ignoring
            // case. So S1 can become s1, or keep its name while only the comment changes.
            if (AssetModule.ScenarioExists(m_pScenarios, pInfo2.Name))
            {
                if (pInfo2.Name.ToUpper() != sName.ToUpper())
                {
                    MessageBox.Show(this, "Scenario name '" + pInfo2.Name + "' has existed.", "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // The scenario's data folder must exist. It is moved only when the new path differs
            // ignoring case, so a case-only rename leaves the folder in place, and a failed move
            // stops before any catalog change.
            string sOldPath = AssetService.GetInstance().GetScenarioPath(sName);
            if (!Directory.Exists(sOldPath))
            {
                MessageBox.Show(this, "Scenario '" + sName + "'s data hasn't existed.", "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string sNewPath = AssetService.GetInstance().GetScenarioPath(pInfo2.Name);
            try
            {
                if (sNewPath.ToUpper() != sOldPath.ToUpper())
                    Directory.Move(sOldPath, sNewPath);
            }
            catch
            {
                MessageBox.Show(this, "Failed to rename scenario.", "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The catalog entry and node are updated in place. When the node carried " (Current)",
            // the registry's active scenario is renamed too and the marker is kept.
            pInfo.Name = pInfo2.Name;
            pInfo.Comment = pInfo2.Comment;
            treeScenario.SelectedNode.Name = pInfo2.Name;
            string sText = treeScenario.SelectedNode.Text;
            bool bIsCurrent = false;
            if (!string.IsNullOrEmpty(sText) && sText.IndexOf(" (Current)") > 0)
            {
                AssetService.GetInstance().AssetRegInfo.ActiveScenario = pInfo2.Name;
                bIsCurrent = true;
            }

            treeScenario.SelectedNode.Text = pInfo2.Name + (string.IsNullOrWhiteSpace(pInfo2.Comment) ? "" : ", " + pInfo2.Comment);
            if (bIsCurrent)
                treeScenario.SelectedNode.Text += " (Current)";

            // Children pointing at the old name, compared ignoring case, are re-parented to the
            // new one before the whole catalog is saved and the rename is logged.
            var pList = m_pScenarios.Where(p => p.Parenent?.ToUpper() == sName.ToUpper());
            if (pList != null)
            {
                foreach (var item in pList)
                {
                    item.Parenent = pInfo2.Name;
                }
            }
            AssetService.GetInstance().SaveScenarioInfoToDB(m_pScenarios);
            Logger.AddLog(LogArea.Asset, LogAction.Update, "Scenario", sName, "Rename a scenario.");
        }

        /// <summary>
        /// Edits the selected scenario's note in a modal dialog. Nothing is saved when the dialog
        /// is not saved or the note is unchanged.
        /// </summary>
        private void btnEditNote_Click(object sender, EventArgs e)
        {
            if (m_pScenarios == null || m_pScenarios.Count < 1)
                return;
            if (treeScenario.SelectedNode == null)
                return;
            var sName = treeScenario.SelectedNode.Name;
            if (string.IsNullOrEmpty(sName))
                return;

            var pInfo = m_pScenarios.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
            if (pInfo == null)
                return;

            var frm = new frmNote();
            if (!frm.Init(pInfo.Note))
                return;
            frm.ShowDialog(this);
            if (!frm.m_bSave)
                return;

            if (pInfo.Note == frm.m_sNote)
                return;

            pInfo.Note = frm.m_sNote;

            AssetService.GetInstance().SaveScenarioInfoToDB(m_pScenarios);
            Logger.AddLog(LogArea.Asset, LogAction.Update, "Scenario", sName, "Edit note.");
        }

        /// <summary>
        /// Validate pushes the focused bound control's value into the scenario before a toolbar
        /// action uses it.
        /// </summary>
        private void toolStrip2_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            this.Validate();
        }

        /// <summary>
        /// Same commit on closing, so an edit in progress reaches the bound ScenarioInfo.
        /// </summary>
        private void frmSWMMScenarioDesigner_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.Validate();
        }

        /// <summary>
        /// The query combo and the control-link checkbox follow Apply Query; the demand combo
        /// follows Apply Demand.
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

        /// <summary>
        /// Persists only for user changes; while ReadScenarioInfo rebinds, the flag skips the
        /// write.
        /// </summary>
        private void chkDemandTwinSet_CheckedChanged(object sender, EventArgs e)
        {
            CheckControlStatus();

            if (!_readingScenarioInfo)
                PersistDemandTwinSet();
        }

        private void cmbDemandTwinSet_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_readingScenarioInfo)
                PersistDemandTwinSet();
        }

        /// <summary>
        /// A changed Name cell assigns that twin set to the selected scenario for the row's Type
        /// code, which is cast to SewerAlternativeType and passed by name. A null value is sent as
        /// an empty string, and failures only show a warning.
        /// </summary>
        private void gridView1_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            if (_readingScenarioInfo || e.Column.FieldName != "Name")
                return;

            var scenario = treeScenario.SelectedNode?.Name ?? "";
            var typeCode = Convert.ToInt32(gridView1.GetRowCellValue(e.RowHandle, "Type"));
            var assign = _scenarioService.AssignTwinSet(
                m_pScenarios, false, scenario, ((SewerAlternativeType)typeCode).ToString(), e.Value?.ToString() ?? "");
            if (!assign.Success)
                MessageBox.Show(this, assign.Message, "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Writes the demand twin set name and its apply flag together under the Demand_By_Nodes
        /// type. Does nothing when no scenario is selected.
        /// </summary>
        private void PersistDemandTwinSet()
        {
            var scenario = treeScenario.SelectedNode?.Name ?? "";
            if (string.IsNullOrEmpty(scenario))
                return;

            var assign = _scenarioService.AssignTwinSet(
                m_pScenarios,
                false,
                scenario,
                SewerAlternativeType.Demand_By_Nodes.ToString(),
                cmbDemandTwinSet.Text ?? "",
                chkDemandTwinSet.Checked);
            if (!assign.Success)
                MessageBox.Show(this, assign.Message, "Scenario", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Builds a snapshot for the semantic interface. Lifecycle is "closed" if disposed, else
        /// "child" when the open child reports state, else "childPending" when a mode is reserved,
        /// else "parent". An empty active scenario is reported as Base. Make Current needs no child
        /// or pending open, a selection, the button enabled and an activation lifetime that is not
        /// completing; Delete is refused for Base in any case.
        /// </summary>
        public ScenarioManagerParentSemanticState ReadScenarioManagerSemanticState()
        {
            var selectedNode = treeScenario.SelectedNode;
            var selected = selectedNode?.Name ?? "";
            var active = AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario;
            if (string.IsNullOrWhiteSpace(active))
                active = "Base";
            var child = _semanticCurrentChild is IScenarioManagerSemanticChild semanticChild
                ? semanticChild.ReadScenarioManagerSemanticState()
                : null;
            var childForm = _semanticCurrentChild;
            var childPending = child == null && !string.IsNullOrEmpty(_semanticPendingChildMode);
            var catalog = ReadScenarioCatalog(active);
            return new ScenarioManagerParentSemanticState
            {
                DomainFamily = "swmm",
                LifecycleState = IsDisposed ? "closed" : child != null ? "child" : childPending ? "childPending" : "parent",
                ActiveScenario = active,
                SelectedScenario = selected,
                SelectedScenarioParent = selectedNode?.Parent?.Name ?? "",
                SelectedScenarioIsCurrent = string.Equals(selected, active, StringComparison.OrdinalIgnoreCase),
                ScenarioCatalog = catalog.Take(SemanticItemLimit).ToArray(),
                ScenarioCount = catalog.Count,
                ScenariosTruncated = catalog.Count > SemanticItemLimit,
                AssetTypeCatalog = ReadAssetTypeCatalog(),
                SelectedAssetTypeId = _semanticSelectedAssetTypeId,
                TwinSetAssignment = ReadTwinSetAssignment(selected, _semanticSelectedAssetTypeId),
                CanMakeCurrent = _semanticCurrentChild == null && !childPending && selectedNode != null &&
                    btnMakeCurrent.Enabled && ActivationLifetime != null &&
                    !ActivationLifetime.CompletionPending,
                CompletionPending = ActivationLifetime?.SelectionPending == true ||
                    ActivationLifetime?.CompletionPending == true,
                LoadedModelConfirmed = ActivationLifetime?.CanReuseCompletion(m_pScenarios, active) == true,
                CanCreate = !childPending && selectedNode != null,
                CanDelete = !childPending && selectedNode != null &&
                    !string.Equals(selected, "Base", StringComparison.OrdinalIgnoreCase),
                CreateMode = child == null ? _semanticPendingChildMode : _semanticCreateMode,
                Child = child,
                ChildIsOpen = childForm != null && !childForm.IsDisposed && childForm.Visible,
            };
        }

        /// <summary>
        /// Sets a semantic value, sending every value to the child dialog while one is open.
        /// Otherwise selectedScenario selects the node with that exact name and rebinds,
        /// selectedAssetType changes which type twinSetAssignment refers to, and twinSetAssignment
        /// assigns a twin set. Unknown ids throw.
        /// </summary>
        public void SetScenarioManagerSemanticValue(string elementId, object value)
        {
            if (_semanticCurrentChild is IScenarioManagerSemanticChild child)
            {
                child.SetScenarioManagerSemanticValue(elementId, value);
                return;
            }
            var stringValue = (value?.ToString()) ?? "";
            if (elementId == "selectedScenario")
            {
                var node = FindScenarioNode(stringValue);
                if (node == null)
                    throw new InvalidOperationException("Scenario was not found.");
                treeScenario.SelectedNode = node;
                ReadScenarioInfo();
                CheckControlStatus();
                return;
            }
            if (elementId == "selectedAssetType")
            {
                // The type must parse, lie within 0 to Demand_By_Nodes, and equal its own name
                // exactly. A numeric string such as "1" parses, but when that value has a name its
                // text differs and the input is refused.
                if (!Enum.TryParse(stringValue, false, out SewerAlternativeType type) ||
                    (int)type < 0 || (int)type > (int)SewerAlternativeType.Demand_By_Nodes ||
                    !string.Equals(type.ToString(), stringValue, StringComparison.Ordinal))
                    throw new InvalidOperationException("Asset type is not valid for the sewer or storm Scenario Manager.");
                _semanticSelectedAssetTypeId = stringValue;
                return;
            }
            if (elementId == "twinSetAssignment")
            {
                SetTwinSetAssignment(stringValue);
                return;
            }
            throw new InvalidOperationException("Unsupported Scenario Manager element '" + elementId + "'.");
        }

        /// <summary>
        /// makeCurrent is checked before routing to a child, and CanMakeCurrent is false while a
        /// child is open, so it runs only on the parent. CanMakeCurrent also ensures a selected
        /// node and an ActivationLifetime exist, and the activation is registered with the lifetime
        /// before the click handler switches scenarios. Other commands go to an open child if there
        /// is one; otherwise they map to the toolbar handlers, Close or a rebind.
        /// </summary>
        public void InvokeScenarioManagerSemanticCommand(string command)
        {
            if (command == "makeCurrent")
            {
                if (!ReadScenarioManagerSemanticState().CanMakeCurrent)
                    throw new InvalidOperationException("Scenario Manager Make Current is not available.");
                ActivationLifetime.BeginObservedActivation(
                    treeScenario.SelectedNode.Name, m_pScenarios);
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
                // On this path btnAdd_Click sees an empty reservation, so it opens the dialog only
                // when no reservation is outstanding.
                case "create":
                    btnAdd_Click(btnAdd, EventArgs.Empty);
                    break;
                case "delete":
                    btnDelete_Click(btnDelete, EventArgs.Empty);
                    break;
                case "close":
                    Close();
                    break;
                case "refresh":
                    ReadScenarioInfo();
                    break;
                default:
                    throw new InvalidOperationException(
                        "Unsupported Scenario Manager command '" + command + "'.");
            }
        }

        /// <summary>
        /// First step of a semantic create. Only the current owner may reserve, only when no create
        /// dialog is open or pending, and only for "create". Returns a new 32-character hex token
        /// (Guid "N" format) that must be passed to the invoke or cancel call.
        /// </summary>
        public string ReserveScenarioManagerSemanticChildOpen(string interactionId, string command)
        {
            if (_semanticInteractionOwner != interactionId)
                throw new InvalidOperationException("Scenario Manager child open owner is no longer current.");
            if (_semanticCreateChild != null || !string.IsNullOrEmpty(_semanticPendingChildMode))
                throw new InvalidOperationException("A Scenario Manager child is already active or opening.");
            if (command != "create")
                throw new InvalidOperationException("Unsupported Scenario Manager child-open command '" + command + "'.");

            _semanticChildOpenRequestedByInteraction = true;
            _semanticPendingChildMode = command;
            _semanticChildOpenReservationOwner = interactionId;
            return _semanticChildOpenReservation = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Second step: returns false without acting unless the owner, reservation owner, token and
        /// mode all match. The token is exposed for the duration of the modal btnAdd_Click and
        /// cleared afterwards. True means the handler ran, not that a scenario was created.
        /// </summary>
        public bool InvokeReservedScenarioManagerSemanticChildOpen(string interactionId, string reservation, string command)
        {
            if (_semanticInteractionOwner != interactionId ||
                _semanticChildOpenReservationOwner != interactionId || _semanticChildOpenReservation != reservation ||
                _semanticPendingChildMode != command)
                return false;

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
        /// Drops the reservation only when both owner and token match; a stale token is ignored.
        /// </summary>
        public void CancelScenarioManagerSemanticChildOpen(string interactionId, string reservation)
        {
            if (_semanticChildOpenReservationOwner != interactionId || _semanticChildOpenReservation != reservation)
                return;
            CancelPendingSemanticChildOpen();
        }

        /// <summary>
        /// Returns the task of the open child's completion source, which finishes when
        /// EndSemanticChild runs. With no child, the returned task is already complete.
        /// </summary>
        public Task GetScenarioManagerSemanticChildCompletion()
        {
            return _semanticCurrentChild != null &&
                _semanticChildCompletions.TryGetValue(_semanticCurrentChild, out var completion)
                ? completion.Task : Task.CompletedTask;
        }

        /// <summary>
        /// Binding the same id again is allowed; a different id is refused while another owns the
        /// dialog.
        /// </summary>
        public void BindScenarioManagerSemanticInteractionOwner(string interactionId)
        {
            if (!string.IsNullOrEmpty(_semanticInteractionOwner) && _semanticInteractionOwner != interactionId)
                throw new InvalidOperationException("Scenario Manager dialog is already owned by another interaction.");
            _semanticInteractionOwner = interactionId;
        }

        /// <summary>
        /// Returns true when the caller owned the dialog or nobody did. On release, a child this
        /// interaction opened is closed, any pending reservation is cancelled, and ownership is
        /// cleared.
        /// </summary>
        public bool ReleaseScenarioManagerSemanticInteractionOwner(string interactionId)
        {
            if (_semanticInteractionOwner != interactionId)
                return string.IsNullOrEmpty(_semanticInteractionOwner);
            if (_semanticCurrentChild is { } child && _semanticActiveChildOwnedByInteraction && !child.IsDisposed)
                child.Close();
            if (!string.IsNullOrEmpty(_semanticChildOpenReservationOwner))
                CancelPendingSemanticChildOpen();
            _semanticInteractionOwner = "";
            return true;
        }

        /// <summary>
        /// Registers a dialog about to be shown: the pending mode becomes the active create mode,
        /// interaction ownership is carried over from the request flag, and a fresh completion
        /// source is stored. Continuations of that task run asynchronously, so waiters do not run
        /// inside EndSemanticChild.
        /// </summary>
        private bool BeginSemanticChild(frmCreateScenario child, string mode, string reservation)
        {
            if (!CanBeginSemanticChild(reservation))
                return false;
            _semanticCreateMode = mode;
            _semanticPendingChildMode = "";
            _semanticCreateChild = child;
            _semanticCurrentChild = child;
            _semanticActiveChildOwnedByInteraction = _semanticChildOpenRequestedByInteraction;
            _semanticChildOpenRequestedByInteraction = false;
            _semanticChildCompletions[child] = new TaskCompletionSource<bool>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            return true;
        }

        /// <summary>
        /// Clears child state only if it still refers to this dialog, then completes and removes
        /// its task. A late call for an older dialog therefore leaves the current one alone.
        /// </summary>
        private void EndSemanticChild(Form child)
        {
            if (ReferenceEquals(_semanticCreateChild, child))
                _semanticCreateChild = null;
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
        /// An empty reservation (a user click) may begin only when none is outstanding. A token
        /// must match the outstanding one, and its owner must still own the dialog.
        /// </summary>
        private bool CanBeginSemanticChild(string reservation)
        {
            if (string.IsNullOrEmpty(reservation))
                return string.IsNullOrEmpty(_semanticChildOpenReservation);
            return _semanticChildOpenReservation == reservation &&
                _semanticChildOpenReservationOwner == _semanticInteractionOwner;
        }

        /// <summary>
        /// Clears the reservation state after a create attempt. A user click (empty token) clears
        /// nothing while a reservation is outstanding, and a token that no longer matches is
        /// ignored, so one attempt cannot consume another's reservation.
        /// </summary>
        private void CompleteSemanticChildOpenAttempt(string reservation)
        {
            if (string.IsNullOrEmpty(reservation))
            {
                if (!string.IsNullOrEmpty(_semanticChildOpenReservation))
                    return;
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
        /// Unconditional reset of the same four fields; callers check ownership first.
        /// </summary>
        private void CancelPendingSemanticChildOpen()
        {
            _semanticChildOpenRequestedByInteraction = false;
            _semanticPendingChildMode = "";
            _semanticChildOpenReservation = "";
            _semanticChildOpenReservationOwner = "";
        }

        /// <summary>
        /// Returns one entry per tree node in pre-order, or an empty list when the tree is empty.
        /// Parent comes from the tree, falling back to the catalog entry's parent; the comment
        /// comes from a name match that ignores case.
        /// </summary>
        private List<ScenarioManagerScenarioSemanticState> ReadScenarioCatalog(string activeScenario)
        {
            var nodes = treeScenario.Nodes.Count > 0 ? GetAllNodes(treeScenario.Nodes[0]) : new List<TreeNode>();
            return nodes.Select(node =>
            {
                var info = m_pScenarios?.FirstOrDefault(item =>
                    string.Equals(item.Name, node.Name, StringComparison.OrdinalIgnoreCase));
                return new ScenarioManagerScenarioSemanticState
                {
                    Name = node.Name,
                    Parent = node.Parent?.Name ?? info?.Parenent ?? "",
                    Comment = info?.Comment ?? "",
                    IsCurrent = string.Equals(node.Name, activeScenario, StringComparison.OrdinalIgnoreCase),
                    ChildCount = node.Nodes.Count,
                };
            }).ToList();
        }

        /// <summary>
        /// Lists every enum value from 0 through Demand_By_Nodes inclusive, with captions from an
        /// AlternativeInfo built with IsWater false.
        /// </summary>
        private static IReadOnlyList<ScenarioManagerAssetTypeSemanticState> ReadAssetTypeCatalog() =>
            Enum.GetValues(typeof(SewerAlternativeType)).Cast<SewerAlternativeType>()
                .Where(type => (int)type >= 0 && (int)type <= (int)SewerAlternativeType.Demand_By_Nodes)
                .Select(type => new ScenarioManagerAssetTypeSemanticState
                {
                    TypeId = type.ToString(),
                    Caption = new AlternativeInfo((int)type, "") { IsWater = false }.Caption,
                    Ordinal = (int)type,
                }).ToArray();

        /// <summary>
        /// The option list is truncated to SemanticItemLimit and reported with its full count and a
        /// truncation flag, alongside the scenario's current assignment for that type.
        /// </summary>
        private ScenarioManagerTwinSetAssignmentSemanticState ReadTwinSetAssignment(
            string scenario, string typeId)
        {
            var options = ReadTwinSetOptions(typeId);
            return new ScenarioManagerTwinSetAssignmentSemanticState
            {
                TypeId = typeId,
                Value = ReadAssignedTwinSet(scenario, typeId),
                Options = options.Take(SemanticItemLimit).ToArray(),
                OptionCount = options.Count,
                OptionsTruncated = options.Count > SemanticItemLimit,
            };
        }

        /// <summary>
        /// Always starts with an empty option. An unparsable type id returns only that; otherwise
        /// the non-empty available names follow.
        /// </summary>
        private List<string> ReadTwinSetOptions(string typeId)
        {
            var options = new List<string> { "" };
            if (!Enum.TryParse(typeId, false, out SewerAlternativeType type))
                return options;
            var values = _scenarioService.ReadAvailableTwinSets(false, (int)type);
            if (values != null)
                options.AddRange(values.Where(item => !string.IsNullOrEmpty(item)));
            return options;
        }

        /// <summary>
        /// Returns an empty string when the scenario is unknown (matched ignoring case) or the type
        /// id does not parse.
        /// </summary>
        private string ReadAssignedTwinSet(string scenario, string typeId)
        {
            var info = m_pScenarios?.FirstOrDefault(item =>
                string.Equals(item.Name, scenario, StringComparison.OrdinalIgnoreCase));
            if (info == null || !Enum.TryParse(typeId, false, out SewerAlternativeType type))
                return "";
            return ScenarioService.ReadAssignedTwinSet(info, false, (int)type);
        }

        /// <summary>
        /// Assigns to the selected scenario under _semanticSelectedAssetTypeId. A failure throws
        /// with the service's message; success rebinds and refreshes the grid.
        /// </summary>
        private void SetTwinSetAssignment(string twinSetName)
        {
            var scenario = treeScenario.SelectedNode?.Name ?? "";
            var result = _scenarioService.AssignTwinSet(
                m_pScenarios, false, scenario, _semanticSelectedAssetTypeId, twinSetName);
            if (!result.Success)
                throw new InvalidOperationException(result.Message);
            ReadScenarioInfo();
            grid.RefreshDataSource();
        }

        public AssetCategory ScenarioManagerAssetCategory => _scenarioManagerAssetCategory;

        /// <summary>
        /// Set by the host. All uses are null-checked, and without it Make Current is not offered
        /// through the semantic interface.
        /// </summary>
        public ScenarioManagerActivationLifetime ActivationLifetime { get; set; }

        /// <summary>
        /// Completes with null when no lifetime is attached.
        /// </summary>
        public Task<ScenarioActivationObservation> GetScenarioActivationCompletion() =>
            ActivationLifetime?.Completion ?? Task.FromResult<ScenarioActivationObservation>(null);

        /// <summary>
        /// Passes the catalog list to reader on the UI thread as it stands, without committing
        /// pending edits. Throws if the catalog was never set.
        /// </summary>
        public TResult ReadScenarioCatalogSnapshot<TResult>(Func<List<ScenarioInfo>, TResult> reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            return InvokeOnScenarioManagerThread(() =>
                reader(m_pScenarios ?? throw new InvalidOperationException("Scenario catalog is not available.")));
        }

        /// <summary>
        /// Like the snapshot read, but first commits the focused grid cell and bound controls so
        /// the reader sees in-progress edits.
        /// </summary>
        public TResult ReadLiveScenarioCatalog<TResult>(Func<List<ScenarioInfo>, TResult> reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            return InvokeOnScenarioManagerThread(() =>
            {
                CommitPendingScenarioManagerEdits();
                return reader(m_pScenarios ?? throw new InvalidOperationException("Scenario catalog is not available."));
            });
        }

        /// <summary>
        /// Commits pending edits, remembers the selected scenario, then runs the operation on the
        /// catalog. The tree is rebuilt and that name reselected in a finally, so the view
        /// refreshes even when the operation throws.
        /// </summary>
        public TResult ExecuteLiveScenarioOperation<TResult>(Func<List<ScenarioInfo>, TResult> operation)
        {
            if (operation == null)
                throw new ArgumentNullException(nameof(operation));
            return InvokeOnScenarioManagerThread(() =>
            {
                CommitPendingScenarioManagerEdits();
                var preferred = treeScenario.SelectedNode?.Name ?? "";
                try
                {
                    return operation(m_pScenarios ?? throw new InvalidOperationException("Scenario catalog is not available."));
                }
                finally
                {
                    RefreshScenarioManagerAfterMutation(preferred);
                }
            });
        }

        /// <summary>
        /// Throws once the form is disposed. From another thread, the call is marshalled with
        /// Invoke and blocks until it finishes on the UI thread.
        /// </summary>
        private TResult InvokeOnScenarioManagerThread<TResult>(Func<TResult> action)
        {
            if (IsDisposed)
                throw new InvalidOperationException("Scenario Manager is closed.");
            return InvokeRequired
                ? (TResult)Invoke(new Func<TResult>(action))
                : action();
        }

        /// <summary>
        /// Posts the active grid editor, ends the current row edit and validates bound controls.
        /// _readingScenarioInfo is forced true meanwhile, so the CellValueChanged and demand
        /// handlers do not call AssignTwinSet for these writes. The earlier flag value is restored
        /// afterwards, which keeps nested calls correct.
        /// </summary>
        private void CommitPendingScenarioManagerEdits()
        {
            var previous = _readingScenarioInfo;
            _readingScenarioInfo = true;
            try
            {
                gridView1.PostEditor();
                gridView1.UpdateCurrentRow();
                Validate();
            }
            finally
            {
                _readingScenarioInfo = previous;
            }
        }

        /// <summary>
        /// PopulateTree selects the active scenario, and the preferred name overrides that when
        /// found. Base is the fallback when nothing is selected; rebinding and enabling follow.
        /// </summary>
        private void RefreshScenarioManagerAfterMutation(string preferredScenario)
        {
            PopulateTree();
            var selected = FindScenarioNode(preferredScenario);
            if (selected != null)
                treeScenario.SelectedNode = selected;
            if (treeScenario.SelectedNode == null && treeScenario.Nodes.Count > 0)
                treeScenario.SelectedNode = treeScenario.Nodes[0];
            ReadScenarioInfo();
            CheckControlStatus();
            grid.RefreshDataSource();
        }

        /// <summary>
        /// Returns the exact, case-sensitive match in tree order, or null when the tree is empty or
        /// nothing matches. SingleOrDefault throws when two nodes share the name.
        /// </summary>
        private TreeNode FindScenarioNode(string scenario)
        {
            if (treeScenario.Nodes.Count == 0)
                return null;
            return GetAllNodes(treeScenario.Nodes[0]).SingleOrDefault(node =>
                string.Equals(node.Name, scenario, StringComparison.Ordinal));
        }
        #endregion

        #region Designer
        /// <summary>
        /// Designer-created fields; components holds the non-control components released in
        /// Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TreeView treeScenario;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripButton btnMakeCurrent;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnReport;
        private System.Windows.Forms.ToolStripButton btnRunAll;
        private DevExpress.XtraTab.XtraTabControl tab;
        private DevExpress.XtraTab.XtraTabPage pageAlternative;
        private DevExpress.XtraTab.XtraTabPage pageOptions;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbSavedQuery;
        private System.Windows.Forms.CheckBox chkSavedQuery;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnRename;
        private System.Windows.Forms.ToolStripButton btnEditNote;
        private System.Windows.Forms.CheckBox chkIncludeControlLink;
        private System.Windows.Forms.ComboBox cmbDemandTwinSet;
        private System.Windows.Forms.CheckBox chkDemandTwinSet;

        /// <summary>
        /// Disposes the designer components when disposing, then the base form.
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
        /// Builds the layout: a hidden top toolbar, the scenario tree with its toolbar filling the
        /// left panel, and a tab control docked right holding the twin set grid and the options
        /// page. The tree, toolbar, buttons, checkboxes, grid ShowingEditor and FormClosing are
        /// wired here, while CellValueChanged and the demand combo are wired in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSWMMScenarioDesigner));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.treeScenario = new System.Windows.Forms.TreeView();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnMakeCurrent = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnRename = new System.Windows.Forms.ToolStripButton();
            this.btnEditNote = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnReport = new System.Windows.Forms.ToolStripButton();
            this.btnRunAll = new System.Windows.Forms.ToolStripButton();
            this.tab = new DevExpress.XtraTab.XtraTabControl();
            this.pageAlternative = new DevExpress.XtraTab.XtraTabPage();
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.pageOptions = new DevExpress.XtraTab.XtraTabPage();
            this.cmbDemandTwinSet = new System.Windows.Forms.ComboBox();
            this.chkDemandTwinSet = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkIncludeControlLink = new System.Windows.Forms.CheckBox();
            this.cmbSavedQuery = new System.Windows.Forms.ComboBox();
            this.chkSavedQuery = new System.Windows.Forms.CheckBox();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tab)).BeginInit();
            this.tab.SuspendLayout();
            this.pageAlternative.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.pageOptions.SuspendLayout();
            this.groupBox1.SuspendLayout();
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
            this.toolStrip1.Size = new System.Drawing.Size(852, 34);
            this.toolStrip1.TabIndex = 20;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.Visible = false;
            // 
            // btnZoom
            // 
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(29, 31);
            // 
            // btnMap
            // 
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(29, 31);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 34);
            // 
            // btnOptions
            // 
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(29, 31);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(10, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(484, 487);
            this.panel1.TabIndex = 21;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.treeScenario);
            this.panel2.Controls.Add(this.toolStrip2);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(10, 6, 10, 0);
            this.panel2.Size = new System.Drawing.Size(484, 487);
            this.panel2.TabIndex = 5;
            // 
            // treeScenario
            // 
            this.treeScenario.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeScenario.HideSelection = false;
            this.treeScenario.Location = new System.Drawing.Point(10, 33);
            this.treeScenario.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.treeScenario.Name = "treeScenario";
            this.treeScenario.Size = new System.Drawing.Size(464, 454);
            this.treeScenario.TabIndex = 0;
            this.treeScenario.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeSelect);
            this.treeScenario.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeScenario_AfterSelect);
            this.treeScenario.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeScenario_NodeMouseDoubleClick);
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnAdd,
            this.btnDelete,
            this.btnMakeCurrent,
            this.toolStripSeparator3,
            this.btnRename,
            this.btnEditNote,
            this.toolStripSeparator1,
            this.btnReport,
            this.btnRunAll});
            this.toolStrip2.Location = new System.Drawing.Point(10, 6);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(464, 27);
            this.toolStrip2.TabIndex = 10;
            this.toolStrip2.Text = "toolStrip2";
            this.toolStrip2.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip2_ItemClicked);
            // 
            // btnAdd
            // 
            this.btnAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.White;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(29, 24);
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.White;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(29, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnMakeCurrent
            // 
            this.btnMakeCurrent.Image = ((System.Drawing.Image)(resources.GetObject("btnMakeCurrent.Image")));
            this.btnMakeCurrent.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMakeCurrent.Name = "btnMakeCurrent";
            this.btnMakeCurrent.Size = new System.Drawing.Size(121, 24);
            this.btnMakeCurrent.Text = "Make Current";
            this.btnMakeCurrent.Click += new System.EventHandler(this.btnMakeCurrent_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnRename
            // 
            this.btnRename.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnRename.Image = ((System.Drawing.Image)(resources.GetObject("btnRename.Image")));
            this.btnRename.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRename.Name = "btnRename";
            this.btnRename.Size = new System.Drawing.Size(29, 24);
            this.btnRename.Text = "Rename";
            this.btnRename.ToolTipText = "Rename";
            this.btnRename.Click += new System.EventHandler(this.btnRename_Click);
            // 
            // btnEditNote
            // 
            this.btnEditNote.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnEditNote.Image = ((System.Drawing.Image)(resources.GetObject("btnEditNote.Image")));
            this.btnEditNote.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnEditNote.Name = "btnEditNote";
            this.btnEditNote.Size = new System.Drawing.Size(29, 24);
            this.btnEditNote.Text = "Edit Note";
            this.btnEditNote.ToolTipText = "Edit Note";
            this.btnEditNote.Click += new System.EventHandler(this.btnEditNote_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnReport
            // 
            this.btnReport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnReport.Image = ((System.Drawing.Image)(resources.GetObject("btnReport.Image")));
            this.btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(29, 24);
            this.btnReport.Text = "Status Report";
            this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
            // 
            // btnRunAll
            // 
            this.btnRunAll.Name = "btnRunAll";
            this.btnRunAll.Text = "Run All";
            this.btnRunAll.Click += new System.EventHandler(this.btnRunAll_Click);
            // 
            // tab
            // 
            this.tab.Dock = System.Windows.Forms.DockStyle.Right;
            this.tab.Location = new System.Drawing.Point(494, 0);
            this.tab.Name = "tab";
            this.tab.SelectedTabPage = this.pageAlternative;
            this.tab.Size = new System.Drawing.Size(453, 487);
            this.tab.TabIndex = 31;
            this.tab.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.pageAlternative,
            this.pageOptions});
            // 
            // pageAlternative
            // 
            this.pageAlternative.Controls.Add(this.grid);
            this.pageAlternative.Name = "pageAlternative";
            this.pageAlternative.Size = new System.Drawing.Size(451, 457);
            this.pageAlternative.Text = "Twin Sets";
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.Location = new System.Drawing.Point(0, 0);
            this.grid.MainView = this.gridView1;
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(451, 457);
            this.grid.TabIndex = 0;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.GridControl = this.grid;
            this.gridView1.Name = "gridView1";
            this.gridView1.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridView1_ShowingEditor);
            // 
            // pageOptions
            // 
            this.pageOptions.Controls.Add(this.cmbDemandTwinSet);
            this.pageOptions.Controls.Add(this.chkDemandTwinSet);
            this.pageOptions.Controls.Add(this.groupBox1);
            this.pageOptions.Name = "pageOptions";
            this.pageOptions.Padding = new System.Windows.Forms.Padding(10);
            this.pageOptions.Size = new System.Drawing.Size(451, 457);
            this.pageOptions.Text = "Options";
            // 
            // cmbDemandTwinSet
            // 
            this.cmbDemandTwinSet.FormattingEnabled = true;
            this.cmbDemandTwinSet.Location = new System.Drawing.Point(235, 187);
            this.cmbDemandTwinSet.Name = "cmbDemandTwinSet";
            this.cmbDemandTwinSet.Size = new System.Drawing.Size(189, 24);
            this.cmbDemandTwinSet.TabIndex = 5;
            // 
            // chkDemandTwinSet
            // 
            this.chkDemandTwinSet.AutoSize = true;
            this.chkDemandTwinSet.Location = new System.Drawing.Point(16, 189);
            this.chkDemandTwinSet.Name = "chkDemandTwinSet";
            this.chkDemandTwinSet.Size = new System.Drawing.Size(159, 20);
            this.chkDemandTwinSet.TabIndex = 4;
            this.chkDemandTwinSet.Text = "Apply Inflow Twin Set:";
            this.chkDemandTwinSet.UseVisualStyleBackColor = true;
            this.chkDemandTwinSet.CheckedChanged += new System.EventHandler(this.chkDemandTwinSet_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkIncludeControlLink);
            this.groupBox1.Controls.Add(this.cmbSavedQuery);
            this.groupBox1.Controls.Add(this.chkSavedQuery);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(10, 10);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(431, 154);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Network Scope";
            // 
            // chkIncludeControlLink
            // 
            this.chkIncludeControlLink.AutoSize = true;
            this.chkIncludeControlLink.Location = new System.Drawing.Point(23, 73);
            this.chkIncludeControlLink.Name = "chkIncludeControlLink";
            this.chkIncludeControlLink.Size = new System.Drawing.Size(408, 20);
            this.chkIncludeControlLink.TabIndex = 3;
            this.chkIncludeControlLink.Text = "Automatically include connected pumps, orifices, weirs and outlets";
            this.chkIncludeControlLink.UseVisualStyleBackColor = true;
            // 
            // cmbSavedQuery
            // 
            this.cmbSavedQuery.FormattingEnabled = true;
            this.cmbSavedQuery.Location = new System.Drawing.Point(208, 32);
            this.cmbSavedQuery.Name = "cmbSavedQuery";
            this.cmbSavedQuery.Size = new System.Drawing.Size(206, 24);
            this.cmbSavedQuery.TabIndex = 1;
            // 
            // chkSavedQuery
            // 
            this.chkSavedQuery.AutoSize = true;
            this.chkSavedQuery.Location = new System.Drawing.Point(6, 34);
            this.chkSavedQuery.Name = "chkSavedQuery";
            this.chkSavedQuery.Size = new System.Drawing.Size(196, 20);
            this.chkSavedQuery.TabIndex = 0;
            this.chkSavedQuery.Text = "Apply to a Query Set of links:";
            this.chkSavedQuery.UseVisualStyleBackColor = true;
            this.chkSavedQuery.CheckedChanged += new System.EventHandler(this.chkSavedQuery_CheckedChanged);
            // 
            // frmSWMMScenarioDesigner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(957, 499);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tab);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmSWMMScenarioDesigner";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Scenario Manager";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmSWMMScenarioDesigner_FormClosing);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tab)).EndInit();
            this.tab.ResumeLayout(false);
            this.pageAlternative.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.pageOptions.ResumeLayout(false);
            this.pageOptions.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
