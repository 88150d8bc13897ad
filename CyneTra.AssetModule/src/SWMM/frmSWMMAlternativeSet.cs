/*
 * Shows the sewer twin sets in a tree with one top-level node per type and one child node per set,
 * and runs create, clone, merge, delete and attribute-edit actions through TwinSetService. Init
 * must be called after construction; it builds the type nodes and then loads the set names under
 * them. The form also serves an outside interaction through ITwinSetsSemanticParent: it returns a
 * state snapshot, sets selections and runs commands, and forwards all three to an open child
 * dialog that supports them. A child opened for an interaction passes through Bind, Reserve,
 * InvokeReserved, BeginSemanticChild, EndSemanticChild and CompleteSemanticChildOpenAttempt in
 * that order, and Release ends the ownership.
 */
using ArcGIS.Desktop.Mapping.Events;
using CyneTra.Application;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Image = System.Drawing.Image;

namespace CyneTra.AssetModule.SWMM
{
    public partial class frmSWMMAlternativeSet : Form
        , ITwinSetsSemanticParent
    {
        /// <summary>
        /// Caps the name arrays in the semantic state, while the count and truncated flags report
        /// the full size. For example, 130 merge targets give 100 names, a count of 130 and a
        /// truncated flag of true.
        /// </summary>
        private const int SemanticNameLimit = 100;

        /// <summary>
        /// Instance owned by this form, used for every model lookup and twin-set change.
        /// </summary>
        private readonly TwinSetService _twinSetService = new();
        /// <summary>
        /// Set while a create or clone dialog is open. PrepareSemanticChildOpen refuses a new
        /// reservation while it is non-null.
        /// </summary>
        private frmCreateAlternative _semanticCreateChild;
        /// <summary>
        /// Set while a global or from-selection dialog is open, and blocks new reservations in the
        /// same way as the create dialog.
        /// </summary>
        private frmCreateSelectionAlternative _semanticSelectionChild;
        /// <summary>
        /// One completion source per open child. EndSemanticChild completes it and removes it, and
        /// GetTwinSetsSemanticChildCompletion hands out its task.
        /// </summary>
        private readonly Dictionary<Form, TaskCompletionSource<bool>> _semanticChildCompletions = new();
        /// <summary>
        /// Id of the interaction bound to this form, or empty when none is bound.
        /// </summary>
        private string _semanticInteractionOwner = "";
        /// <summary>
        /// The open child of either dialog type. While it implements ITwinSetsSemanticChild, state
        /// reads, value changes and commands go to it instead of this form.
        /// </summary>
        private Form _semanticCurrentChild;
        /// <summary>
        /// Mode passed to BeginSemanticChild, reported as CreateMode while a child is open.
        /// </summary>
        private string _semanticCreateMode = "";
        /// <summary>
        /// Merge target chosen through SetTwinSetsSemanticValue. It is cleared when the tree
        /// selection changes and when a state read finds it missing from the current targets.
        /// </summary>
        private string _semanticMergeTarget = "";
        /// <summary>
        /// Takes the values "unknown", "checking", "empty" or "available". Only
        /// mnuCreateFromSel_Click changes it.
        /// </summary>
        private string _semanticSelectionReadiness = "unknown";
        /// <summary>
        /// Incremented on each map selection change while subscribed and reset to zero when the
        /// subscription starts. It is read and written only through Interlocked.
        /// </summary>
        private long _semanticSelectionRevision;
        /// <summary>
        /// Ensures the map selection handler is subscribed once and unsubscribed once.
        /// </summary>
        private bool _semanticSelectionRevisionSubscribed;
        /// <summary>
        /// Mode that has been reserved but not yet begun. While it is non-empty and no child state
        /// exists, the form reports "childPending" and every Can flag is false.
        /// </summary>
        private string _semanticPendingChildMode = "";
        /// <summary>
        /// Set by PrepareSemanticChildOpen and moved into _semanticActiveChildOwnedByInteraction
        /// when the child begins.
        /// </summary>
        private bool _semanticChildOpenRequestedByInteraction;
        /// <summary>
        /// Type of the operation in progress. It is reported instead of the tree selection while a
        /// child is pending or open.
        /// </summary>
        private string _semanticOperationTypeId = "";
        /// <summary>
        /// Source set name of a clone. It is empty for the create modes and is reported as the
        /// selected set while a child is pending or open.
        /// </summary>
        private string _semanticOperationSourceName = "";
        /// <summary>
        /// Token from ReserveTwinSetsSemanticChildOpen. While it is non-empty, children opened
        /// without this token cannot begin.
        /// </summary>
        private string _semanticChildOpenReservation = "";
        /// <summary>
        /// Interaction id that made the current reservation.
        /// </summary>
        private string _semanticChildOpenReservationOwner = "";
        /// <summary>
        /// Holds a reservation only during the synchronous part of
        /// InvokeReservedTwinSetsSemanticChildOpen. Each click handler copies it at entry, before
        /// its first await resets it.
        /// </summary>
        private string _semanticInvokingChildOpenReservation = "";
        /// <summary>
        /// True when the open child came from a reserved interaction request. Release closes only
        /// such a child.
        /// </summary>
        private bool _semanticActiveChildOwnedByInteraction;

        public frmSWMMAlternativeSet()
        {
            // The token is captured before the controls are built, so it is already fixed when the
            // form's handle exists.
            TwinSetsSemanticLaunchToken = TwinSetsSemanticLaunchScope.CaptureToken();
            InitializeComponent();
        }

        public string TwinSetsSemanticLaunchToken { get; }

        /// <summary>
        /// Initialize controls and read data
        /// </summary>
        public bool Init()
        {
            // Controls come first because ReadData finds type nodes by the keys that InitControls
            // creates.
            if (!InitControls())
                return false;
            return ReadData();
        }

        /// <summary>
        /// Initialize controls
        /// </summary>
        private bool InitControls()
        {
            // Clearing first keeps a repeated Init from duplicating the type nodes.
            tree.Nodes.Clear();
            foreach (var item in _twinSetService.GetSewerCatalog())
            {
                // The node key is the type's enum name, which later code looks up by key or parses
                // back with Enum.TryParse. The caption is for display only.
                tree.Nodes.Add(item.Type.ToString(), item.Caption, imageList1.Images.IndexOfKey("FolderClose"), imageList1.Images.IndexOfKey("FolderOpen"));
            }
            return true;
        }

        /// <summary>
        /// Read data
        /// </summary>
        private bool ReadData()
        {
            // Walks the enum from Junction to Inflow inclusive, so it relies on the members in
            // that range being contiguous. Types that have no tree node are skipped.
            for (SewerAlternativeType i = SewerAlternativeType.Junction; i <= SewerAlternativeType.Inflow; i++)
            {
                // An indexer lookup by key returns null when the catalog has no node for this
                // type.
                TreeNode typeNode = tree.Nodes[i.ToString()];
                if (typeNode == null)
                    continue;

                // A null or empty name list leaves the type node without children.
                List<string> names = _twinSetService.GetSewerSetNames(i);
                if (names == null || names.Count < 1)
                    continue;
                foreach (string name in names)
                {
                    // Child keys take the form "Type_Name", for example "Conduit_Dry".
                    typeNode.Nodes.Add(i.ToString() + "_" + name, name, imageList1.Images.IndexOfKey("Alternative"), imageList1.Images.IndexOfKey("Alternative"));
                }
            }
            return true;
        }

        /// <summary>
        /// Adds a set node under its type, skipping a name that already exists with different case.
        /// For example, with "Dry" present, adding "DRY" does nothing. It also does nothing when
        /// the type node is missing. The service operations below call it as their callback.
        /// </summary>
        private void AddAlterntiveItem(SewerAlternativeType nType, string sName)
        {
            TreeNode typeNode = tree.Nodes[nType.ToString()];
            if (typeNode == null)
                return;
            // Both branches add the same node, but the empty branch needs no duplicate check.
            if (typeNode.Nodes.Count < 1)
            {
                typeNode.Nodes.Add(nType.ToString() + "_" + sName, sName, imageList1.Images.IndexOfKey("Alternative"), imageList1.Images.IndexOfKey("Alternative"));
            }
            else
            {
                foreach (TreeNode found in typeNode.Nodes)
                {
                    // Names are compared with uppercase versions, so duplicates are found without
                    // regard to case.
                    if (found.Text.ToUpper() == sName.ToUpper())
                    {
                        return;
                    }
                }
                typeNode.Nodes.Add(nType.ToString() + "_" + sName, sName, imageList1.Images.IndexOfKey("Alternative"), imageList1.Images.IndexOfKey("Alternative"));
            }
        }

        /// <summary>
        /// Creates a set of the selected type. The type comes from the selected type node or from
        /// the parent of a selected set.
        /// </summary>
        private async void btnNew_Click(object sender, EventArgs e)
        {
            // This must be captured before the first await, because the caller's finally resets
            // the field once this handler yields.
            string semanticOpenReservation = _semanticInvokingChildOpenReservation;
            try
            {
            SewerAlternativeType nType;
            TreeNode pNode = tree.SelectedNode;
            // An early return still runs the outer finally, which clears a reservation that this
            // attempt owned.
            if (pNode == null)
                return;
            string sType = "";
            // A top-level node is a type node, so its own key is the type. For a set node the
            // parent's key is used.
            TreeNode pParenet = pNode.Parent;
            if (pParenet == null)
            {
                sType = pNode.Name;
            }
            else
            {
                sType = pNode.Parent.Name;
            }
            if (string.IsNullOrEmpty(sType))
                return;
            // Stops when the key does not name a SewerAlternativeType member.
            if (!Enum.TryParse(sType, out nType))
                return;

            TwinSetModelHandle pModelInfo = _twinSetService.GetSewerModel();
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty in the current scenario.", MessageCategory.Alert);
                return;
            }

            // The name starts empty, and pAltInfo.Name is read after the dialog closes.
            var pAltInfo = new AlternativeInfo((int)nType, "");
            pAltInfo.IsWater = false;
            var frm = new frmCreateAlternative();
            // When InitAsync fails, no child begins and the dialog object is not shown.
            if (await frm.InitAsync(false, pAltInfo, false))
            {
                // BeginSemanticChild fails when another reservation is outstanding or the token
                // does not match. The unshown dialog is then disposed.
                if (!BeginSemanticChild(frm, "create", semanticOpenReservation, nType.ToString(), ""))
                {
                    frm.Dispose();
                    return;
                }
                try
                {

                // Modal, so the inner finally runs only after the dialog closes, whether the user
                // cancelled, confirmed or an exception was thrown.
                frm.ShowDialog();
                if (!frm.m_bOK)
                    return;
                // The service receives a provider for the selected feature IDs of this type's
                // asset layer, plus the apply-selection flag and a callback that adds the tree
                // node. The provider returns null when the layer is missing or the ID field is
                // empty.
                await _twinSetService.CreateSewerAsync(
                    pModelInfo,
                    nType,
                    pAltInfo.Name,
                    frm.m_bApplySelection,
                    async () =>
                    {
                        List<string> pSelectionFilter = null;
                        var pFeatureLayer = AssetModule.GetAssetLayer((int)nType);
                        string sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)nType).IDField;
                        if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                        }

                        return pSelectionFilter;
                    },
                    () => AddAlterntiveItem(nType, pAltInfo.Name));
                }
                finally
                {
                    // Clears the child fields and completes the task that
                    // GetTwinSetsSemanticChildCompletion handed out.
                    EndSemanticChild(frm);
                }
            }
            }
            finally
            {
                // Runs on every exit path, including the early returns before any child began.
                CompleteSemanticChildOpenAttempt(semanticOpenReservation);
            }
        }

        /// <summary>
        /// Creates a set of one name across the sewer types. It runs synchronously, and the
        /// operation type is reported as "all".
        /// </summary>
        private void mnuCreateGlobal_Click(object sender, EventArgs e)
        {
            string semanticOpenReservation = _semanticInvokingChildOpenReservation;
            try
            {
            TwinSetModelHandle pModelInfo = _twinSetService.GetSewerModel();
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty in the current scenario.", MessageCategory.Alert);
                return;
            }

            var frm = new frmCreateSelectionAlternative();
            // The second argument is true here and false in mnuCreateFromSel_Click.
            if (!frm.Init(false, true))
                return;
            if (!BeginSemanticChild(frm, "createGlobal", semanticOpenReservation, "all", ""))
            {
                frm.Dispose();
                return;
            }
            try
            {

            frm.ShowDialog();
            if (!frm.m_bOK)
                return;
            // The new set's name comes from m_sID. An empty value ends the operation without a
            // service call.
            string sName = frm.m_sID;
            if (string.IsNullOrEmpty(sName))
                return;
            // The service calls back with each type, and AddAlterntiveItem adds sName under that
            // type, skipping names already present.
            _twinSetService.CreateSewerGlobal(pModelInfo, sName, (i) => AddAlterntiveItem(i, sName));
            }
            finally
            {
                EndSemanticChild(frm);
            }
            }
            finally
            {
                CompleteSemanticChildOpenAttempt(semanticOpenReservation);
            }
        }

        /// <summary>
        /// Creates sets from the current map selection. It checks first that some asset is
        /// selected.
        /// </summary>
        private async void mnuCreateFromSel_Click(object sender, EventArgs e)
        {
            // Captured before the selection check awaits, for the same reason as in btnNew_Click.
            string semanticOpenReservation = _semanticInvokingChildOpenReservation;
            try
            {
            // "checking" is visible to state reads while the selection query is awaited.
            _semanticSelectionReadiness = "checking";
            if (!await AssetModule.HasSelectionAsync(AssetIDType.All))
            {
                _semanticSelectionReadiness = "empty";
                ServiceModule.ShowMsg("The selection is empty.", MessageCategory.Alert);
                return;
            }
            // The value stays "available" or "empty" until the next call, even if the map
            // selection later changes.
            _semanticSelectionReadiness = "available";

            TwinSetModelHandle pModelInfo = _twinSetService.GetSewerModel();
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty in the current scenario.", MessageCategory.Alert);
                return;
            }

            var frm = new frmCreateSelectionAlternative();
            if (!frm.Init(false, false))
                return;
            if (!BeginSemanticChild(frm, "createFromSelection", semanticOpenReservation, "all", ""))
            {
                frm.Dispose();
                return;
            }
            try
            {

            frm.ShowDialog();
            if (!frm.m_bOK)
                return;
            string sName = frm.m_sID;
            if (string.IsNullOrEmpty(sName))
                return;
            // Unlike btnNew_Click, the ID provider receives the type, so the service can ask for
            // each type's selected IDs.
            await _twinSetService.CreateSewerFromSelectionAsync(
                pModelInfo,
                sName,
                async (i) =>
                {
                    List<string> pSelectionFilter = null;
                    var pFeatureLayer = AssetModule.GetAssetLayer((int)i);
                    string sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)i).IDField;
                    if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
                    {
                        pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                    }

                    return pSelectionFilter;
                },
                (i) => AddAlterntiveItem(i, sName));
            }
            finally
            {
                EndSemanticChild(frm);
            }
            }
            finally
            {
                CompleteSemanticChildOpenAttempt(semanticOpenReservation);
            }
        }

        /// <summary>
        /// Rebuilds the merge menu on each opening. It clears the old items first, so a type node,
        /// Rule set or empty target list leaves the menu empty.
        /// </summary>
        private void btnMergeTo_DropDownOpening(object sender, EventArgs e)
        {
            btnMergeTo.DropDownItems.Clear();
            TreeNode pNode = tree.SelectedNode;
            if (pNode == null)
                return;
            string sSetName = pNode.Text;
            if (string.IsNullOrEmpty(sSetName))
                return;
            string sType = "";
            TreeNode pParenet = pNode.Parent;
            if (pParenet != null)
            {
                sType = pNode.Parent.Name;
            }
            if (string.IsNullOrEmpty(sType))
                return;
            // Rule sets are never offered merge targets, and ReadTwinSetsSemanticState applies the
            // same rule.
            if (sType == "Rule")
                return;
            if (!Enum.TryParse(sType, out SewerAlternativeType nType))
                return;

            List<string> targets = _twinSetService.GetSewerMergeTargets(nType, sSetName);
            if (targets == null || targets.Count < 1)
                return;

            foreach (string target in targets)
            {
                btnMergeTo.DropDownItems.Add(target);
            }
        }

        /// <summary>
        /// Merges the selected set into the clicked target. InvokeTwinSetsSemanticCommand also
        /// calls it with a new menu item whose text is the stored merge target.
        /// </summary>
        private void btnMergeTo_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Returns when the event, the item or the item text is missing.
            if (!(e != null && e.ClickedItem != null) || string.IsNullOrEmpty(e.ClickedItem.Text))
                return;
            string sTargetName = e.ClickedItem.Text;
            if (string.IsNullOrEmpty(sTargetName))
                return;
            TreeNode pNode = tree.SelectedNode;
            if (pNode == null)
                return;
            string sSetName = pNode.Text;
            if (string.IsNullOrEmpty(sSetName))
                return;
            string sType = "";
            TreeNode pParenet = pNode.Parent;
            if (pParenet != null)
            {
                sType = pNode.Parent.Name;
            }
            if (string.IsNullOrEmpty(sType))
                return;
            // Rule sets cannot be merged.
            if (sType == "Rule")
                return;
            if (!Enum.TryParse(sType, out SewerAlternativeType nType))
                return;

            TwinSetModelHandle pModelInfo = _twinSetService.GetSewerModel();
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty in the current scenario.", MessageCategory.Alert);
                return;
            }

            // Only Yes proceeds; No and Cancel both return.
            DialogResult res = MessageBox.Show("Are you sure you want to merge twin set '" + sSetName + "' to '" + sTargetName + "'?",
                                            "Twin Sets", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            if (res != DialogResult.Yes)
                return;

            _twinSetService.MergeSewer(pModelInfo, nType, sSetName, sTargetName);
        }

        /// <summary>
        /// Deletes the selected set. Type nodes have no parent and are ignored. Unlike merge, Rule
        /// sets can be deleted.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            TreeNode pNode = tree.SelectedNode;
            if (pNode == null)
                return;
            string sSetName = pNode.Text;
            if (string.IsNullOrEmpty(sSetName))
                return;
            string sType = "";
            TreeNode pParenet = pNode.Parent;
            if (pParenet != null)
            {
                sType = pNode.Parent.Name;
            }
            if (string.IsNullOrEmpty(sType))
                return;
            if (!Enum.TryParse(sType, out SewerAlternativeType nType))
                return;
            DialogResult res = MessageBox.Show("Are you sure you want to delete twin set '" + sSetName + "'?", "Twin Sets",
                                            MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            if (res != DialogResult.Yes)
                return;

            // The service call runs before the node is removed, so an exception from Delete leaves
            // the node in the tree.
            _twinSetService.Delete((int)nType, sSetName);

            tree.Nodes.Remove(pNode);
        }

        /// <summary>
        /// Opens the attribute editor for the selected set through a model command. Type nodes are
        /// ignored.
        /// </summary>
        private void btnTwinAttribute_Click(object sender, EventArgs e)
        {
            TreeNode pNode = tree.SelectedNode;
            if (pNode == null)
                return;
            string sID = pNode.Text;
            if (string.IsNullOrEmpty(sID))
                return;
            string sType = "";
            TreeNode pParenet = pNode.Parent;
            if (pParenet != null)
            {
                sType = pNode.Parent.Name;
            }
            if (string.IsNullOrEmpty(sType))
                return;
            if (!Enum.TryParse(sType, out SewerAlternativeType nType))
                return;

            // Rule opens the set itself, with no asset type. Other types after Curve have no
            // attribute editor, matching IsAttributesAvailable.
            if (nType == SewerAlternativeType.Rule)
            {
                // The asset type is None because Rule sets belong to no asset layer.
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.EditAlternative,
                    AssetType = (int)AssetIDType.None,
                    ID = sID
                });
            }
            else
            {
                if (nType > SewerAlternativeType.Curve)
                    return;
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.EditAltAttribute,
                    AssetType = (int)nType,
                    ID = sID
                });
            }
            // Logged only after one of the two commands has run.
            Logger.AddLog(LogArea.Asset, LogAction.Edit, "Twin Set", sID, "Edit Twin Set.");
        }

        /// <summary>
        /// Clones the selected set under a new name. A set node must be selected, and its text is
        /// the source.
        /// </summary>
        private async void btnClone_Click(object sender, EventArgs e)
        {
            string semanticOpenReservation = _semanticInvokingChildOpenReservation;
            try
            {
            SewerAlternativeType nType;
            TreeNode pNode = tree.SelectedNode;
            if (pNode == null)
                return;
            string sID = pNode.Text;
            if (string.IsNullOrEmpty(sID))
                return;
            string sType = "";
            TreeNode pParenet = pNode.Parent;
            if (pParenet != null)
            {
                sType = pNode.Parent.Name;
            }
            if (string.IsNullOrEmpty(sType))
                return;
            if (!Enum.TryParse(sType, out nType))
                return;

            TwinSetModelHandle pModelInfo = _twinSetService.GetSewerModel();
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty in the current scenario.", MessageCategory.Alert);
                return;
            }

            var pAltInfo = new AlternativeInfo((int)nType, "");
            var frm = new frmCreateAlternative();
            // The third argument is true here and false in btnNew_Click.
            if (await frm.InitAsync(false, pAltInfo, true))
            {
                // The source name is stored so that state reads report the clone source while the
                // dialog is open.
                if (!BeginSemanticChild(frm, "clone", semanticOpenReservation, nType.ToString(), sID))
                {
                    frm.Dispose();
                    return;
                }
                try
                {

                frm.ShowDialog();
                if (!frm.m_bOK)
                    return;
                // SameName gets a fixed message, and SourceMissing or Error show the service's
                // message. Other statuses show nothing.
                TwinSetCloneResult result = _twinSetService.CloneSewer(pModelInfo, nType, sID, pAltInfo.Name, () => AddAlterntiveItem(nType, pAltInfo.Name));
                if (result.Status == TwinSetCloneStatus.SameName)
                    ServiceModule.ShowMsg("Could not clone a twin set with same name.", MessageCategory.Alert);
                else if (result.Status == TwinSetCloneStatus.SourceMissing || result.Status == TwinSetCloneStatus.Error)
                {
                    ServiceModule.ShowMsg(result.Message, MessageCategory.Alert);
                }
                }
                finally
                {
                    EndSemanticChild(frm);
                }
            }
            }
            finally
            {
                CompleteSemanticChildOpenAttempt(semanticOpenReservation);
            }
        }

        /// <summary>
        /// Builds the snapshot that the interaction reads. The lifecycle is "closed" when the form
        /// is disposed, "child" with child state, "childPending" after a reservation before the
        /// child begins, and "parent" otherwise.
        /// </summary>
        public TwinSetsParentSemanticState ReadTwinSetsSemanticState()
        {
            TreeNode selectedNode = tree.SelectedNode;
            // Selecting set "Dry" under type node "Conduit" gives typeId "Conduit" and selectedSet
            // "Dry". Selecting the type node "Conduit" gives "Conduit" and "".
            TreeNode selectedType = selectedNode?.Parent ?? selectedNode;
            string typeId = selectedType?.Name ?? "";
            string selectedSet = selectedNode?.Parent == null ? "" : selectedNode.Text;
            bool modelReady = _twinSetService.GetSewerModel() != null;
            var mergeTargets = new List<string>();
            // Merge targets are listed only for a selected set whose type is not Rule.
            if (!string.IsNullOrEmpty(selectedSet) &&
                Enum.TryParse(typeId, out SewerAlternativeType selectedSewerType) &&
                selectedSewerType != SewerAlternativeType.Rule)
            {
                mergeTargets = _twinSetService.GetSewerMergeTargets(selectedSewerType, selectedSet) ?? new List<string>();
            }
            // A side effect of reading: a stored target that is no longer offered is dropped,
            // which also makes CanMerge false.
            if (!mergeTargets.Contains(_semanticMergeTarget, StringComparer.Ordinal))
                _semanticMergeTarget = "";

            TwinSetsChildSemanticState childState;
            // Dialogs that do not implement the child interface give no child state, so the form
            // then reports "parent".
            if (_semanticCurrentChild is ITwinSetsSemanticChild childParent)
            {
                childState = childParent.ReadTwinSetsSemanticState();
            }
            else
            {
                childState = null;
            }
            Form currentChild = _semanticCurrentChild;
            bool pendingChildTransition = childState == null && !string.IsNullOrEmpty(_semanticPendingChildMode);
            // While a child is open or pending, the reported set is the operation's source name,
            // which is empty except for clone, rather than the tree selection.
            string actionSetName = childState != null || pendingChildTransition ? _semanticOperationSourceName : selectedSet;
            // The type comes from the child's TypeId if it has one, then from the pending
            // operation type, then from the tree.
            string actionTypeId = !string.IsNullOrEmpty(childState?.TypeId)
                ? childState.TypeId
                : (pendingChildTransition && !string.IsNullOrEmpty(_semanticOperationTypeId)
                    ? _semanticOperationTypeId
                    : typeId);

            // Each Can flag is false while a child is pending. Create, clone and merge also need
            // the model, and delete needs only a selected set. AttributesAvailable uses the tree's
            // type and set, not the values reported for the action.
            return new TwinSetsParentSemanticState
            {
                DomainFamily = "swmm",
                LifecycleState = IsDisposed ? "closed" : childState != null ? "child" : pendingChildTransition ? "childPending" : "parent",
                SelectedTypeId = actionTypeId,
                SelectedTwinSetName = actionSetName,
                SourceName = actionSetName,
                MergeTarget = _semanticMergeTarget,
                MergeTargets = mergeTargets.Take(SemanticNameLimit).ToArray(),
                MergeTargetCount = mergeTargets.Count,
                MergeTargetsTruncated = mergeTargets.Count > SemanticNameLimit,
                ModelReady = modelReady,
                SelectionReadiness = _semanticSelectionReadiness,
                SelectionRevision = Interlocked.Read(ref _semanticSelectionRevision),
                TypeCatalog = ReadTypeCatalog(),
                AttributesAvailable = IsAttributesAvailable(typeId, selectedSet),
                CanCreate = !pendingChildTransition && modelReady && !string.IsNullOrEmpty(typeId),
                CanCreateGlobal = !pendingChildTransition && modelReady,
                CanCreateFromSelection = !pendingChildTransition && modelReady,
                CanClone = !pendingChildTransition && modelReady && !string.IsNullOrEmpty(selectedSet),
                CanMerge = !pendingChildTransition && modelReady && !string.IsNullOrEmpty(selectedSet) && !string.IsNullOrEmpty(_semanticMergeTarget),
                CanDelete = !pendingChildTransition && !string.IsNullOrEmpty(selectedSet),
                CreateMode = childState == null ? _semanticPendingChildMode : _semanticCreateMode,
                Child = childState,
                ChildIsOpen = currentChild != null && !currentChild.IsDisposed && currentChild.Visible
            };
        }

        /// <summary>
        /// Forwards to an open semantic child. Otherwise it accepts only "selectedTypeId",
        /// "selectedTwinSetName" and "mergeTarget", and throws on any other element or on a value
        /// not found.
        /// </summary>
        public void SetTwinSetsSemanticValue(string elementId, object value)
        {
            if (_semanticCurrentChild is ITwinSetsSemanticChild childParent)
            {
                childParent.SetTwinSetsSemanticValue(elementId, value);
                return;
            }

            string selectedValue = value?.ToString() ?? "";
            if (elementId == "selectedTypeId")
            {
                // Matches type node keys exactly. SingleOrDefault throws if two nodes share a key.
                // A new type discards the stored merge target.
                tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SingleOrDefault(node => node.Name == selectedValue)
                    ?? throw new InvalidOperationException("Twin Sets type was not found.");
                _semanticMergeTarget = "";
            }
            else if (elementId == "selectedTwinSetName")
            {
                // The set is looked up under the type of the current selection by its display
                // text, so a type must be selected first.
                TreeNode typeNode = tree.SelectedNode?.Parent ?? tree.SelectedNode;
                if (typeNode == null)
                    throw new InvalidOperationException("Select a Twin Sets type first.");
                tree.SelectedNode = typeNode.Nodes.Cast<TreeNode>().SingleOrDefault(node => node.Text == selectedValue)
                    ?? throw new InvalidOperationException("Twin set was not found under the selected type.");
                _semanticMergeTarget = "";
            }
            else if (elementId == "mergeTarget")
            {
                TreeNode pNode = tree.SelectedNode;
                // The target must be in the service's current list for the selected set, compared
                // ordinally. A selected type node has no parent and so gives an empty type, which
                // fails TryParse.
                string type = pNode?.Parent?.Name ?? "";
                string source = pNode?.Parent == null ? "" : pNode.Text;
                if (!Enum.TryParse(type, out SewerAlternativeType parsedType) ||
                    !(_twinSetService.GetSewerMergeTargets(parsedType, source) ?? new List<string>())
                        .Contains(selectedValue, StringComparer.Ordinal))
                    throw new InvalidOperationException("Merge target is not available for the selected twin set.");
                _semanticMergeTarget = selectedValue;
            }
            else throw new InvalidOperationException($"Unsupported Twin Sets element '{elementId}'.");
        }

        /// <summary>
        /// Forwards to an open semantic child. The create commands here pass no reservation, so
        /// their child can begin only while no reservation is outstanding.
        /// </summary>
        public void InvokeTwinSetsSemanticCommand(string command)
        {
            if (_semanticCurrentChild is ITwinSetsSemanticChild semanticChild)
            {
                semanticChild.InvokeTwinSetsSemanticCommand(command);
                return;
            }
            switch (command)
            {
                case "create": btnNew_Click(btnNew, EventArgs.Empty); break;
                case "createGlobal": mnuCreateGlobal_Click(mnuCreateGlobal, EventArgs.Empty); break;
                case "createFromSelection": mnuCreateFromSel_Click(mnuCreateFromSel, EventArgs.Empty); break;
                case "clone": btnClone_Click(btnClone, EventArgs.Empty); break;
                case "merge":
                    // Merge needs a target stored earlier through SetTwinSetsSemanticValue.
                    if (string.IsNullOrEmpty(_semanticMergeTarget)) throw new InvalidOperationException("Select a merge target first.");
                    btnMergeTo_DropDownItemClicked(btnMergeTo, new ToolStripItemClickedEventArgs(new ToolStripMenuItem(_semanticMergeTarget)));
                    break;
                case "delete": btnDelete_Click(btnDelete, EventArgs.Empty); break;
                // Does nothing, because each state read recomputes everything from the tree and
                // the service.
                case "refresh": break;
                case "close": Close(); break;
                default: throw new InvalidOperationException($"Unsupported Twin Sets command '{command}'.");
            }
        }

        /// <summary>
        /// Only the bound owner may reserve. PrepareSemanticChildOpen throws if a child is active
        /// or pending, or if the command is not a child-opening one. The token is a new GUID in "N"
        /// format, 32 hexadecimal digits.
        /// </summary>
        public string ReserveTwinSetsSemanticChildOpen(string interactionId, string command)
        {
            if (_semanticInteractionOwner != interactionId)
                throw new InvalidOperationException("Twin Sets child open owner is no longer current.");
            PrepareSemanticChildOpen(command);
            _semanticChildOpenReservationOwner = interactionId;
            _semanticChildOpenReservation = Guid.NewGuid().ToString("N");
            return _semanticChildOpenReservation;
        }

        /// <summary>
        /// Returns false without running anything unless the owner, the reservation owner, the
        /// token and the pending mode all match.
        /// </summary>
        public bool InvokeReservedTwinSetsSemanticChildOpen(string interactionId, string reservation, string command)
        {
            if (_semanticInteractionOwner != interactionId
                || _semanticChildOpenReservationOwner != interactionId
                || _semanticChildOpenReservation != reservation
                || _semanticPendingChildMode != command)
                return false;

            _semanticInvokingChildOpenReservation = reservation;
            try
            {
                InvokeReservedSemanticChildOpen(command);
                return true;
            }
            finally
            {
                // Cleared once the handler returns or yields at its first await. By then the
                // handler has already copied the token.
                _semanticInvokingChildOpenReservation = "";
            }
        }

        /// <summary>
        /// A token or owner that does not match is ignored silently, so a stale cancel cannot clear
        /// another interaction's reservation.
        /// </summary>
        public void CancelTwinSetsSemanticChildOpen(string interactionId, string reservation)
        {
            if (_semanticChildOpenReservationOwner != interactionId || _semanticChildOpenReservation != reservation)
                return;
            CancelPendingSemanticChildOpen();
        }

        /// <summary>
        /// Returns an already completed task when no child is open or the child has no completion
        /// entry.
        /// </summary>
        public Task GetTwinSetsSemanticChildCompletion()
        {
            return _semanticCurrentChild != null &&
                _semanticChildCompletions.TryGetValue(_semanticCurrentChild, out TaskCompletionSource<bool> completion)
                    ? completion.Task
                    : Task.CompletedTask;
        }

        /// <summary>
        /// Rebinding the same id is allowed, and another id throws. The selection counter restarts
        /// at zero only when a new subscription is made.
        /// </summary>
        public void BindTwinSetsSemanticInteractionOwner(string interactionId)
        {
            if (!string.IsNullOrEmpty(_semanticInteractionOwner) && _semanticInteractionOwner != interactionId)
                throw new InvalidOperationException("Twin Sets dialog is already owned by another interaction.");
            if (!_semanticSelectionRevisionSubscribed)
            {
                Interlocked.Exchange(ref _semanticSelectionRevision, 0L);
                MapSelectionChangedEvent.Subscribe(OnTwinSetsSemanticSelectionChanged);
                _semanticSelectionRevisionSubscribed = true;
            }
            _semanticInteractionOwner = interactionId;
        }

        /// <summary>
        /// For a different id it returns true only if no one owns the form. Closing the owned child
        /// lets the handler that showed it reach its finally and call EndSemanticChild.
        /// </summary>
        public bool ReleaseTwinSetsSemanticInteractionOwner(string interactionId)
        {
            if (_semanticInteractionOwner != interactionId)
                return string.IsNullOrEmpty(_semanticInteractionOwner);
            Form currentChild = _semanticCurrentChild;
            if (currentChild != null && _semanticActiveChildOwnedByInteraction && !currentChild.IsDisposed)
                currentChild.Close();
            if (!string.IsNullOrEmpty(_semanticChildOpenReservationOwner))
                CancelPendingSemanticChildOpen();
            if (_semanticSelectionRevisionSubscribed)
            {
                MapSelectionChangedEvent.Unsubscribe(OnTwinSetsSemanticSelectionChanged);
                _semanticSelectionRevisionSubscribed = false;
            }
            _semanticInteractionOwner = "";
            return true;
        }

        /// <summary>
        /// Only the count of changes is kept; the event arguments are not used.
        /// </summary>
        private void OnTwinSetsSemanticSelectionChanged(MapSelectionChangedEventArgs args) =>
            Interlocked.Increment(ref _semanticSelectionRevision);

        /// <summary>
        /// Records the pending mode and operation details, so state reads report "childPending"
        /// with the right type before the handler runs.
        /// </summary>
        private void PrepareSemanticChildOpen(string mode)
        {
            if (_semanticCreateChild != null || _semanticSelectionChild != null || !string.IsNullOrEmpty(_semanticPendingChildMode))
                throw new InvalidOperationException("A Twin Sets child is already active or opening.");
            if (mode != "create" && mode != "createGlobal" && mode != "createFromSelection" && mode != "clone")
                throw new InvalidOperationException($"Unsupported Twin Sets child-open command '{mode}'.");

            TreeNode selectedNode = tree.SelectedNode;
            // The operation type is the parent's key for a selected set, the node's own key for a
            // selected type node, and otherwise empty.
            _semanticOperationTypeId = selectedNode?.Parent?.Name ?? selectedNode?.Name ?? "";
            _semanticOperationSourceName = mode == "clone" && selectedNode?.Parent != null ? selectedNode.Text : "";
            _semanticChildOpenRequestedByInteraction = true;
            _semanticPendingChildMode = mode;
        }

        /// <summary>
        /// Moves the form from pending to child state. Both overloads are identical except for the
        /// typed field they set. RunContinuationsAsynchronously keeps code awaiting the completion
        /// from running inside EndSemanticChild.
        /// </summary>
        private bool BeginSemanticChild(frmCreateAlternative child, string mode, string reservation, string operationTypeId, string operationSourceName)
        {
            if (!CanBeginSemanticChild(reservation))
                return false;
            _semanticOperationTypeId = operationTypeId;
            _semanticOperationSourceName = operationSourceName;
            _semanticCreateMode = mode;
            _semanticPendingChildMode = "";
            _semanticCreateChild = child;
            _semanticCurrentChild = child;
            // Ownership moves here from the request flag, and the flag is reset so the next child
            // does not inherit it.
            _semanticActiveChildOwnedByInteraction = _semanticChildOpenRequestedByInteraction;
            _semanticChildOpenRequestedByInteraction = false;
            _semanticChildCompletions[child] = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            return true;
        }

        private bool BeginSemanticChild(frmCreateSelectionAlternative child, string mode, string reservation, string operationTypeId, string operationSourceName)
        {
            if (!CanBeginSemanticChild(reservation))
                return false;
            _semanticOperationTypeId = operationTypeId;
            _semanticOperationSourceName = operationSourceName;
            _semanticCreateMode = mode;
            _semanticPendingChildMode = "";
            _semanticSelectionChild = child;
            _semanticCurrentChild = child;
            _semanticActiveChildOwnedByInteraction = _semanticChildOpenRequestedByInteraction;
            _semanticChildOpenRequestedByInteraction = false;
            _semanticChildCompletions[child] = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            return true;
        }

        /// <summary>
        /// The child fields are reset only if this dialog is still the current child. The
        /// completion is always removed and completed.
        /// </summary>
        private void EndSemanticChild(Form child)
        {
            if (_semanticCreateChild == child)
                _semanticCreateChild = null;
            if (_semanticSelectionChild == child)
                _semanticSelectionChild = null;
            if (_semanticCurrentChild == child)
            {
                _semanticCurrentChild = null;
                _semanticCreateMode = "";
                _semanticPendingChildMode = "";
                _semanticOperationTypeId = "";
                _semanticOperationSourceName = "";
                _semanticActiveChildOwnedByInteraction = false;
            }
            if (_semanticChildCompletions.TryGetValue(child, out TaskCompletionSource<bool> completion))
            {
                _semanticChildCompletions.Remove(child);
                completion.TrySetResult(true);
            }
        }

        /// <summary>
        /// Without a token, a child may begin only when no reservation is outstanding. With a
        /// token, it must match the current one and the reserving owner must still own the form.
        /// For example, a manual Create click while token "x" is reserved is refused.
        /// </summary>
        private bool CanBeginSemanticChild(string reservation)
        {
            return string.IsNullOrEmpty(reservation)
                ? string.IsNullOrEmpty(_semanticChildOpenReservation)
                : _semanticChildOpenReservation == reservation && _semanticChildOpenReservationOwner == _semanticInteractionOwner;
        }

        /// <summary>
        /// Clears reservation state only for its own token. An attempt with no token clears nothing
        /// while another token is outstanding, and clears the pending fields when none is. The
        /// operation type and source are left for EndSemanticChild or cancel to reset.
        /// </summary>
        private void CompleteSemanticChildOpenAttempt(string reservation)
        {
            if (string.IsNullOrEmpty(reservation)
                ? !string.IsNullOrEmpty(_semanticChildOpenReservation)
                : _semanticChildOpenReservation != reservation)
                return;
            _semanticChildOpenRequestedByInteraction = false;
            _semanticPendingChildMode = "";
            _semanticChildOpenReservation = "";
            _semanticChildOpenReservationOwner = "";
        }

        /// <summary>
        /// Accepts only the four child-opening commands that PrepareSemanticChildOpen accepts.
        /// </summary>
        private void InvokeReservedSemanticChildOpen(string command)
        {
            switch (command)
            {
                case "create": btnNew_Click(btnNew, EventArgs.Empty); break;
                case "createGlobal": mnuCreateGlobal_Click(mnuCreateGlobal, EventArgs.Empty); break;
                case "createFromSelection": mnuCreateFromSel_Click(mnuCreateFromSel, EventArgs.Empty); break;
                case "clone": btnClone_Click(btnClone, EventArgs.Empty); break;
                default: throw new InvalidOperationException($"Unsupported Twin Sets child-open command '{command}'.");
            }
        }

        /// <summary>
        /// Clears the reservation and the pending operation but leaves an open child untouched.
        /// </summary>
        private void CancelPendingSemanticChildOpen()
        {
            _semanticChildOpenRequestedByInteraction = false;
            _semanticPendingChildMode = "";
            _semanticChildOpenReservation = "";
            _semanticChildOpenReservationOwner = "";
            _semanticOperationTypeId = "";
            _semanticOperationSourceName = "";
        }

        /// <summary>
        /// One entry per type node in tree order, with set names capped at SemanticNameLimit and
        /// the full count reported.
        /// </summary>
        private IReadOnlyList<TwinSetsTypeSemanticState> ReadTypeCatalog()
        {
            return tree.Nodes.Cast<TreeNode>().Select(type => new TwinSetsTypeSemanticState
            {
                TypeId = type.Name,
                Caption = type.Text,
                TwinSetNames = type.Nodes.Cast<TreeNode>().Take(SemanticNameLimit).Select(node => node.Text).ToArray(),
                TwinSetNameCount = type.Nodes.Count,
                TwinSetNamesTruncated = type.Nodes.Count > SemanticNameLimit
            }).ToArray();
        }

        /// <summary>
        /// Relies on enum order: every type up to Curve, plus Rule. An empty set name
        /// means a type node is selected and gives false.
        /// </summary>
        private static bool IsAttributesAvailable(string typeId, string setName)
        {
            return !string.IsNullOrEmpty(setName) &&
                Enum.TryParse(typeId, out SewerAlternativeType sewerType) &&
                (sewerType <= SewerAlternativeType.Curve || sewerType == SewerAlternativeType.Rule);
        }
    }
}
