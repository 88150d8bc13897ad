/*
 * Shows water twin sets in a two-level tree, with type nodes keyed by enum name and set nodes
 * beneath them, and runs create, global create, create-from-selection, clone, merge, delete and
 * attribute commands on the selected node through TwinSetService and ModelService. An outside
 * interaction can drive the same commands through the ITwinSetsSemanticParent members: it binds as
 * owner, reads a state snapshot, sets selection values and invokes commands, and these go to the
 * open child dialog when it implements ITwinSetsSemanticChild. Opening a dialog for an interaction
 * takes two steps: Reserve records the pending mode and returns a token, and InvokeReserved runs
 * the matching click handler. That handler's BeginSemanticChild, EndSemanticChild and
 * CompleteSemanticChildOpenAttempt calls then move the shared fields from pending to open to idle.
 * A TaskCompletionSource kept for each child lets the interaction await the modal dialog's close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra;
using CyneTra.Application;
using CyneTra.Core.Common;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// The semantic members read and change the tree, so WinForms requires them to be called on the
    /// thread that owns this form, the same as the click handlers.
    /// </summary>
    public class frmAlternativeSet : Form, ITwinSetsSemanticParent
    {
        /// <summary>
        /// Caps how many names a snapshot lists. With 150 merge targets, MergeTargets holds the
        /// first 100, MergeTargetCount is 150 and MergeTargetsTruncated is true. ReadTypeCatalog
        /// applies the same cap to each type.
        /// </summary>
        private const int SemanticNameLimit = 100;
        private readonly TwinSetService _twinSetService = new TwinSetService();
        /// <summary>
        /// Set by the matching BeginSemanticChild overload and cleared by EndSemanticChild. While
        /// either child reference or a pending mode is set, PrepareSemanticChildOpen refuses
        /// another open.
        /// </summary>
        private frmCreateAlternative _semanticCreateChild;
        private frmCreateSelectionAlternative _semanticSelectionChild;
        /// <summary>
        /// The dialog currently shown, of either type. Semantic reads, values and commands go to it
        /// when it implements ITwinSetsSemanticChild.
        /// </summary>
        private Form _semanticCurrentChild;
        /// <summary>
        /// One completion for each open dialog. BeginSemanticChild creates it, and EndSemanticChild
        /// completes and removes it, so GetTwinSetsSemanticChildCompletion can return a task that
        /// finishes when the modal dialog closes.
        /// </summary>
        private readonly Dictionary<Form, System.Threading.Tasks.TaskCompletionSource<bool>> _semanticChildCompletions = new Dictionary<Form, System.Threading.Tasks.TaskCompletionSource<bool>>();
        /// <summary>
        /// Id of the interaction that owns the form; empty means nobody owns it. Reservation,
        /// invoke and release calls compare against it.
        /// </summary>
        private string _semanticInteractionOwner = "";
        private string _semanticCreateMode = "";
        /// <summary>
        /// Merge target chosen through SetTwinSetsSemanticValue. ReadTwinSetsSemanticState clears
        /// it once it is no longer among the selected set's targets, and the merge command refuses
        /// to run while it is empty.
        /// </summary>
        private string _semanticMergeTarget = "";
        /// <summary>
        /// Readiness reported in the snapshot. It starts as "unknown" and is changed to "checking",
        /// then to "empty" or "available", only in mnuCreateFromSel_Click.
        /// </summary>
        private string _semanticSelectionReadiness = "unknown";
        /// <summary>
        /// Command that has been reserved but not yet opened as a dialog. While it is non-empty and
        /// no child state exists, the snapshot is childPending and every Can* flag is false.
        /// </summary>
        private string _semanticPendingChildMode = "";
        /// <summary>
        /// Type id and source set name of the operation being opened or shown. They let the
        /// snapshot keep reporting the operation while a dialog covers the tree.
        /// </summary>
        private string _semanticOperationTypeId = "";
        private string _semanticOperationSourceName = "";
        /// <summary>
        /// Token returned by ReserveTwinSetsSemanticChildOpen and the interaction that took it.
        /// While a token is held, CanBeginSemanticChild refuses a handler started without it, such
        /// as a toolbar click.
        /// </summary>
        private string _semanticChildOpenReservation = "";
        private string _semanticChildOpenReservationOwner = "";
        /// <summary>
        /// Non-empty only while InvokeReservedTwinSetsSemanticChildOpen runs. Each open handler
        /// copies it into a local on its first line, before any await, so the token survives after
        /// this field is reset.
        /// </summary>
        private string _semanticInvokingChildOpenReservation = "";
        /// <summary>
        /// True from PrepareSemanticChildOpen until a dialog begins or the attempt ends.
        /// BeginSemanticChild moves it into _semanticActiveChildOwnedByInteraction, which decides
        /// whether releasing the owner closes the dialog.
        /// </summary>
        private bool _semanticChildOpenRequestedByInteraction;
        private bool _semanticActiveChildOwnedByInteraction;
        /// <summary>
        /// Counts map selection changes since the owner was bound. Interlocked keeps both the
        /// increment and the read of this 64-bit value atomic.
        /// </summary>
        private long _semanticSelectionRevision;
        private bool _semanticSelectionRevisionSubscribed;

        private System.ComponentModel.IContainer components = null;
        private ToolStrip toolStrip1;
        private TreeView tree;
        private ImageList imageList1;
        private ToolStripDropDownButton btnMergeTo;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnDelete;
        private ToolStripSplitButton btnNew;
        private ToolStripMenuItem mnuCreateFromSel;
        private ToolStripButton btnTwinAttribute;
        private ToolStripButton btnClone;
        private ToolStripMenuItem mnuCreateGlobal;

        public frmAlternativeSet()
        {
            // The launch token is captured once here and the property below returns it unchanged.
            TwinSetsSemanticLaunchToken = TwinSetsSemanticLaunchScope.CaptureToken();
            InitializeComponent();
        }

        public string TwinSetsSemanticLaunchToken { get; }

        /// <summary>
        /// Must be called after construction to fill the tree. ReadData finds type nodes by key, so
        /// InitControls has to add them first. Both steps return true in every path shown.
        /// </summary>
        public bool Init()
        {
            if (!InitControls())
                return false;

            return ReadData();
        }

        private bool InitControls()
        {
            // Clearing first makes a repeated Init rebuild the tree instead of duplicating nodes.
            // Each catalog item becomes a top-level node keyed by its enum name, which the
            // handlers later parse back with Enum.TryParse; images 0 and 1 are the closed and open
            // folder.
            tree.Nodes.Clear();
            foreach (TwinSetCatalogItem<WaterAlternativeType> pItem in _twinSetService.GetWaterCatalog())
            {
                tree.Nodes.Add(pItem.Type.ToString(), pItem.Caption, 0, 1);
            }

            return true;
        }

        private bool ReadData()
        {
            // Loads every type the tree lists, 0 through Demand. A value with no tree node is
            // skipped because the keyed lookup returns null.
            for (WaterAlternativeType nType = 0; nType <= WaterAlternativeType.Demand; nType++)
            {
                var pType = tree.Nodes[nType.ToString()];
                if (pType == null)
                    continue;

                // A null or empty list leaves the type node with no children.
                List<string> list = _twinSetService.GetWaterSetNames(nType);
                if ((list == null) || (list.Count < 1))
                    continue;

                foreach (string sName in list)
                {
                    // Set nodes are keyed "Type_Name" and show the set name as text. The handlers
                    // use the text as the set id and the parent node's key as its type.
                    pType.Nodes.Add(nType.ToString() + "_" + sName, sName, 2, 2);
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a set node under its type unless a node with the same text already exists, compared
        /// without case. With "Main" present, adding "MAIN" does nothing. This is the add-to-tree
        /// callback handed to the service; a missing type node is ignored.
        /// </summary>
        private void AddAlterntiveItem(WaterAlternativeType nType, string sName)
        {
            var pType = tree.Nodes[nType.ToString()];
            if (pType == null)
                return;

            // With no children there is nothing to compare, so the node is added directly.
            if (pType.Nodes.Count < 1)
            {
                pType.Nodes.Add(nType.ToString() + "_" + sName, sName, 2, 2);
                return;
            }

            // check duplicate item
            foreach (TreeNode pNode in pType.Nodes)
            {
                if (pNode.Text.ToUpper() == sName.ToUpper())
                    return;
            }

            pType.Nodes.Add(nType.ToString() + "_" + sName, sName, 2, 2);
        }

        /// <summary>
        /// Creates one set of the selected type. The type comes from the node itself when a type
        /// node is selected, or from its parent when a set node is. The outer finally ends the open
        /// attempt on every return path, including early returns before any dialog appears.
        /// </summary>
        private async void btnNew_Click(object sender, EventArgs e)
        {
            // Copied before the first await. Once InitAsync yields,
            // InvokeReservedTwinSetsSemanticChildOpen returns and resets the field, but this local
            // still carries the token to BeginSemanticChild.
            string semanticOpenReservation = _semanticInvokingChildOpenReservation;
            try
            {
            WaterAlternativeType nType;
            TreeNode pNode = tree.SelectedNode;
            if (pNode == null)
                return;

            string sType = "";
            var pParenet = pNode.Parent;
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
            if (!Enum.TryParse(sType, out nType))
                return;

            TwinSetModelHandle pModelInfo = _twinSetService.GetWaterModel();
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty in the current scenario.", MessageCategory.Warning);
                return;
            }

            // An empty AlternativeInfo is handed to the dialog, and the new set's name is read
            // back from pAltInfo.Name after the dialog closes.
            var pAltInfo = new AlternativeInfo((int)nType, "");
            var frm = new frmCreateAlternative();
            if (await frm.InitAsync(true, pAltInfo, false))
            {
                // Refused when a reservation is held that this call does not carry. The dialog has
                // not been shown yet and is disposed.
                if (!BeginSemanticChild(frm, "create", semanticOpenReservation, nType.ToString(), ""))
                {
                    frm.Dispose();
                    return;
                }
                try
                {
                    // ShowDialog blocks until the dialog closes, so EndSemanticChild in the
                    // finally runs only after the user closes it or a release does.
                    frm.ShowDialog();
                    if (!frm.m_bOK)
                        return;

                    // m_bApplySelection is passed along with a selection callback. The callback
                    // returns the selected feature IDs from the type's asset layer, or null when
                    // that layer or its ID field is missing.
                    await _twinSetService.CreateWaterAsync(
                        pModelInfo,
                        nType,
                        pAltInfo.Name,
                        frm.m_bApplySelection,
                        async () =>
                        {
                            List<string> pSelectionFilter = null;
                            var pFeatureLayer = AssetModule.GetAssetLayer((int)nType);
                            string sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)nType).IDField;
                            if ((pFeatureLayer != null) && !string.IsNullOrEmpty(sIDField))
                            {
                                pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                            }

                            return pSelectionFilter;
                        },
                        () => AddAlterntiveItem(nType, pAltInfo.Name));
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
        /// Creates one named set across types. frmCreateSelectionAlternative is initialised with
        /// true, true here and with true, false for create-from-selection, and the name is read
        /// from m_sID. CreateWaterGlobal gets a callback that adds the name under whatever type it
        /// is passed.
        /// </summary>
        private void mnuCreateGlobal_Click(object sender, EventArgs e)
        {
            // Copied like the other open handlers so the Begin and Complete calls see the same
            // token.
            string semanticOpenReservation = _semanticInvokingChildOpenReservation;
            try
            {
            TwinSetModelHandle pModelInfo = _twinSetService.GetWaterModel();
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty in the current scenario.", MessageCategory.Warning);
                return;
            }

            var frm = new frmCreateSelectionAlternative();
            if (!frm.Init(true, true))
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

                string sName = frm.m_sID;
                // OK with an empty name returns without creating anything.
                if (string.IsNullOrEmpty(sName))
                    return;

                _twinSetService.CreateWaterGlobal(pModelInfo, sName, (nType) => AddAlterntiveItem(nType, sName));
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
        /// Checks the map selection before anything else and records the result in
        /// _semanticSelectionReadiness. An empty selection stops with a warning and opens no
        /// dialog.
        /// </summary>
        private async void mnuCreateFromSel_Click(object sender, EventArgs e)
        {
            string semanticOpenReservation = _semanticInvokingChildOpenReservation;
            try
            {
            _semanticSelectionReadiness = "checking";
            if (!await AssetModule.HasSelectionAsync())
            {
                _semanticSelectionReadiness = "empty";
                ServiceModule.ShowMsg("The selection is empty.", MessageCategory.Warning);
                return;
            }
            // The readiness stays "available" even if a later step returns early.
            _semanticSelectionReadiness = "available";

            TwinSetModelHandle pModelInfo = _twinSetService.GetWaterModel();
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty in the current scenario.", MessageCategory.Warning);
                return;
            }

            var frm = new frmCreateSelectionAlternative();
            if (!frm.Init(true, false))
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

                // The ID callback gets a type i and returns that layer's selected IDs, or null if
                // the layer or ID field is missing. The add callback puts the name under each type
                // it is given.
                await _twinSetService.CreateWaterFromSelectionAsync(
                    pModelInfo,
                    sName,
                    async (i) =>
                    {
                        List<string> pSelectionFilter = null;
                        var pFeatureLayer = AssetModule.GetAssetLayer((int)i);
                        string sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)i).IDField;
                        if ((pFeatureLayer != null) && !string.IsNullOrEmpty(sIDField))
                        {
                            pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                        }

                        return pSelectionFilter;
                    },
                    (nType) => AddAlterntiveItem(nType, sName));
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
        /// Rebuilds the Merge to list each time it opens. Because it clears first, a type node, a
        /// Rule set or an empty service result leaves the list empty instead of showing targets
        /// from an earlier selection.
        /// </summary>
        private void btnMergeTo_DropDownOpening(object sender, EventArgs e)
        {
            btnMergeTo.DropDownItems.Clear();

            TreeNode pNode = tree.SelectedNode;
            if (pNode == null)
                return;

            string sID = pNode.Text;
            if (string.IsNullOrEmpty(sID))
                return;

            string sType = "";
            var pParent = pNode.Parent;
            if (pParent != null)
            {
                sType = pNode.Parent.Name;
            }
            if (string.IsNullOrEmpty(sType))
                return;

            // Rule sets get no merge targets; ReadTwinSetsSemanticState applies the same
            // exclusion.
            if (sType == "Rule")
                return;

            WaterAlternativeType nType;
            if (!Enum.TryParse(sType, out nType))
                return;

            List<string> list = _twinSetService.GetWaterMergeTargets(nType, sID);
            if (list == null || list.Count < 1)
                return;

            foreach (var sM in list)
            {
                btnMergeTo.DropDownItems.Add(sM);
            }
        }

        /// <summary>
        /// Merges the selected set into the clicked target after a Yes confirmation.
        /// InvokeTwinSetsSemanticCommand also calls this with a synthetic item, so the same checks
        /// and confirmation apply there.
        /// </summary>
        private void btnMergeTo_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e == null || e.ClickedItem == null)
                return;
            if (string.IsNullOrEmpty(e.ClickedItem.Text))
                return;
            string sNew = e.ClickedItem.Text;
            if (string.IsNullOrEmpty(sNew))
                return;

            TreeNode pNode = tree.SelectedNode;
            if (pNode == null)
                return;

            string sID = pNode.Text;
            if (string.IsNullOrEmpty(sID))
                return;

            string sType = "";
            var pParent = pNode.Parent;
            if (pParent != null)
            {
                sType = pNode.Parent.Name;
            }
            if (string.IsNullOrEmpty(sType))
                return;

            if (sType == "Rule")
                return;

            WaterAlternativeType nType;
            if (!Enum.TryParse(sType, out nType))
                return;

            TwinSetModelHandle pModelInfo = _twinSetService.GetWaterModel();
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty in the current scenario.", MessageCategory.Warning);
                return;
            }

            var dlgResult = MessageBox.Show("Are you sure you want to merge twin set '" + sID + "' to '" + sNew + "'?", "Twin Sets",
                  MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (dlgResult != System.Windows.Forms.DialogResult.Yes)
                return;

            _twinSetService.MergeWater(pModelInfo, nType, sID, sNew);
        }

        /// <summary>
        /// Deletes the selected set after confirmation, then removes its node. Unlike the create,
        /// clone and merge paths it does not require the water model, and it accepts Rule sets.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            TreeNode pNode = tree.SelectedNode;
            if (pNode == null)
                return;

            string sID = pNode.Text;
            if (string.IsNullOrEmpty(sID))
                return;

            string sType = "";
            var pParent = pNode.Parent;
            if (pParent != null)
            {
                sType = pNode.Parent.Name;
            }
            if (string.IsNullOrEmpty(sType))
                return;

            WaterAlternativeType nType;
            if (!Enum.TryParse(sType, out nType))
                return;

            var dlgResult = MessageBox.Show("Are you sure you want to delete twin set '" + sID + "'?", "Twin Sets",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (dlgResult != System.Windows.Forms.DialogResult.Yes)
                return;

            // The service receives the type's integer value and the set name. The node is removed
            // only after that call returns.
            _twinSetService.Delete((int)nType, sID);
            tree.Nodes.Remove(pNode);
        }

        /// <summary>
        /// Opens attributes for the selected set through a model command. Rule sets use GetRule
        /// with AssetType 0; other types use GetFacility with the type's value, and values above 5
        /// return without logging. IsAttributesAvailable applies the same rule for the snapshot.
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
            var pParent = pNode.Parent;
            if (pParent != null)
            {
                sType = pNode.Parent.Name;
            }
            if (string.IsNullOrEmpty(sType))
                return;

            WaterAlternativeType nType;
            if (!Enum.TryParse(sType, out nType))
                return;

            if (nType == WaterAlternativeType.Rule)
            {
                var pModelCmd = new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.GetRule,
                    AssetType = 0,
                    ID = sID
                };

                ModelService.GetInstance().RunModelCmd(pModelCmd);
            }
            else
            {
                if ((int)nType > 5)
                    return;

                // facility
                var pModelCmd = new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.GetFacility,
                    AssetType = (int)nType,
                    ID = sID
                };

                ModelService.GetInstance().RunModelCmd(pModelCmd);
            }

            // Logged for both command kinds once the command has run.
            Logger.AddLog(LogArea.Test, LogAction.Create, "Twin Set", sID, "Edit Twin Set.");
        }

        /// <summary>
        /// Clones the selected set under a new name; with only a type node selected there is no
        /// source, so it returns. The dialog opens in clone mode (third InitAsync argument true),
        /// and the new name again comes back in pAltInfo.Name.
        /// </summary>
        private async void btnClone_Click(object sender, EventArgs e)
        {
            string semanticOpenReservation = _semanticInvokingChildOpenReservation;
            try
            {
            WaterAlternativeType nType;
            TreeNode pNode = tree.SelectedNode;
            if (pNode == null)
                return;

            string sID = pNode.Text;
            if (string.IsNullOrEmpty(sID))
                return;

            string sType = "";
            var pParenet = pNode.Parent;
            if (pParenet != null)
            {
                sType = pNode.Parent.Name;
            }
            if (string.IsNullOrEmpty(sType))
                return;

            if (!Enum.TryParse(sType, out nType))
                return;

            TwinSetModelHandle pModelInfo = _twinSetService.GetWaterModel();
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty in the current scenario.", MessageCategory.Warning);
                return;
            }

            var pAltInfo = new AlternativeInfo((int)nType, "");
            var frm = new frmCreateAlternative();
            if (await frm.InitAsync(true, pAltInfo, true))
            {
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

                    TwinSetCloneResult result = _twinSetService.CloneWater(pModelInfo, nType, sID, pAltInfo.Name, () => AddAlterntiveItem(nType, pAltInfo.Name));
                    // Only SameName, SourceMissing and Error show a message; any other status
                    // shows nothing here.
                    if (result.Status == TwinSetCloneStatus.SameName)
                        ServiceModule.ShowMsg("Could not clone a twin set with same name.", MessageCategory.Warning);
                    else if (result.Status == TwinSetCloneStatus.SourceMissing || result.Status == TwinSetCloneStatus.Error)
                    {
                        ServiceModule.ShowMsg(result.Message, MessageCategory.Warning);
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
        /// KeyPreview is set in InitializeComponent, so F1 reaches the form even while the tree has
        /// focus.
        /// </summary>
        private void frmAlternativeSet_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.F1)
                AssetModule.ShowHelp(this, 70);
        }

        /// <summary>
        /// Builds the snapshot an interaction reads. The type comes from the selected node's
        /// parent, or from the node itself for a type node, and setName is empty unless a set node
        /// is selected. For example, selecting set "A" under type Demand gives typeId "Demand" and
        /// setName "A".
        /// </summary>
        public TwinSetsParentSemanticState ReadTwinSetsSemanticState()
        {
            TreeNode selected = tree.SelectedNode;
            TreeNode typeNode = selected?.Parent ?? selected;
            string typeId = typeNode?.Name ?? "";
            string setName = selected?.Parent == null ? "" : selected.Text;
            bool modelReady = _twinSetService.GetWaterModel() != null;
            List<string> mergeTargets = new List<string>();
            if (!string.IsNullOrEmpty(setName) && Enum.TryParse(typeId, out WaterAlternativeType waterType) && waterType != WaterAlternativeType.Rule)
                mergeTargets = _twinSetService.GetWaterMergeTargets(waterType, setName) ?? new List<string>();
            // Reading has a side effect: a merge target no longer offered for the current
            // selection is cleared, so CanMerge cannot be true for a stale target.
            if (!mergeTargets.Contains(_semanticMergeTarget, StringComparer.Ordinal)) _semanticMergeTarget = "";
            TwinSetsChildSemanticState childState = _semanticCurrentChild is ITwinSetsSemanticChild child ? child.ReadTwinSetsSemanticState() : null;
            Form activeChild = _semanticCurrentChild;
            // Pending means a reservation is held but no dialog with its own state is open yet.
            bool childPending = childState == null && !string.IsNullOrEmpty(_semanticPendingChildMode);
            // The type is chosen in this order: the child's own TypeId, then the type recorded at
            // reservation (only while pending), then the tree's type. With a child open but an
            // empty child TypeId, the tree's type is used.
            string operationTypeId = !string.IsNullOrEmpty(childState?.TypeId) ? childState.TypeId : !childPending || string.IsNullOrEmpty(_semanticOperationTypeId) ? typeId : _semanticOperationTypeId;
            // The source name comes from the stored operation whenever a child is open or pending.
            // A create therefore reports an empty source, and a clone reports the set it copies.
            string operationSourceName = childState != null || childPending ? _semanticOperationSourceName : setName;
            // Lifecycle is checked in the order closed, child, childPending, parent. Every Can*
            // flag is false while pending, and CanDelete is the only one that does not also need
            // the water model. AttributesAvailable follows the live selection rather than the
            // operation.
            return new TwinSetsParentSemanticState
            {
                DomainFamily = "water",
                LifecycleState = IsDisposed ? "closed" : childState != null ? "child" : childPending ? "childPending" : "parent",
                SelectedTypeId = operationTypeId,
                SelectedTwinSetName = operationSourceName,
                SourceName = operationSourceName,
                MergeTarget = _semanticMergeTarget,
                MergeTargets = mergeTargets.Take(SemanticNameLimit).ToArray(),
                MergeTargetCount = mergeTargets.Count,
                MergeTargetsTruncated = mergeTargets.Count > SemanticNameLimit,
                ModelReady = modelReady,
                SelectionReadiness = _semanticSelectionReadiness,
                SelectionRevision = Interlocked.Read(ref _semanticSelectionRevision),
                TypeCatalog = ReadTypeCatalog(),
                AttributesAvailable = IsAttributesAvailable(typeId, setName),
                CanCreate = !childPending && modelReady && !string.IsNullOrEmpty(typeId),
                CanCreateGlobal = !childPending && modelReady,
                CanCreateFromSelection = !childPending && modelReady,
                CanClone = !childPending && modelReady && !string.IsNullOrEmpty(setName),
                CanMerge = !childPending && modelReady && !string.IsNullOrEmpty(setName) && !string.IsNullOrEmpty(_semanticMergeTarget),
                CanDelete = !childPending && !string.IsNullOrEmpty(setName),
                CreateMode = childState == null ? _semanticPendingChildMode : _semanticCreateMode,
                Child = childState,
                ChildIsOpen = activeChild != null && !activeChild.IsDisposed && activeChild.Visible
            };
        }

        /// <summary>
        /// Values go to the open child when it implements ITwinSetsSemanticChild. Otherwise the
        /// three element ids change the tree selection or the merge target, and any other id
        /// throws. A failed lookup throws rather than leaving the selection as it was, and
        /// SingleOrDefault also throws when more than one node matches.
        /// </summary>
        public void SetTwinSetsSemanticValue(string elementId, object value)
        {
            if (_semanticCurrentChild is ITwinSetsSemanticChild child)
            {
                child.SetTwinSetsSemanticValue(elementId, value);
                return;
            }
            string text = value?.ToString() ?? "";
            if (elementId == "selectedTypeId")
            {
                // Matches a top-level node by key. Changing the selection clears the merge target,
                // because it belonged to the previous set.
                tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SingleOrDefault(node => node.Name == text) ?? throw new InvalidOperationException("Twin Sets type was not found.");
                _semanticMergeTarget = "";
            }
            else if (elementId == "selectedTwinSetName")
            {
                // Looks for the set by exact text under the selected type, or under the parent of
                // a selected set; a difference in case is not a match.
                TreeNode parent = tree.SelectedNode?.Parent ?? tree.SelectedNode;
                if (parent == null) throw new InvalidOperationException("Select a Twin Sets type first.");
                tree.SelectedNode = parent.Nodes.Cast<TreeNode>().SingleOrDefault(node => node.Text == text) ?? throw new InvalidOperationException("Twin set was not found under the selected type.");
                _semanticMergeTarget = "";
            }
            else if (elementId == "mergeTarget")
            {
                TreeNode selected = tree.SelectedNode;
                // The target must be in the service's list for the selected set. With a type node
                // selected the parent is null, parsing "" fails, and the call throws.
                if (!Enum.TryParse(selected?.Parent?.Name ?? "", out WaterAlternativeType waterType) ||
                    !(_twinSetService.GetWaterMergeTargets(waterType, selected?.Parent == null ? "" : selected.Text) ?? new List<string>()).Contains(text, StringComparer.Ordinal))
                    throw new InvalidOperationException("Merge target is not available for the selected twin set.");
                _semanticMergeTarget = text;
            }
            else throw new InvalidOperationException("Unsupported Twin Sets element '" + elementId + "'.");
        }

        /// <summary>
        /// Commands go to the open child when it implements ITwinSetsSemanticChild. Otherwise the
        /// click handlers run directly with no token, so an open command here succeeds only while
        /// no reservation is held. The async handlers return to this caller at their first await.
        /// "refresh" does nothing because each state read recomputes everything.
        /// </summary>
        public void InvokeTwinSetsSemanticCommand(string command)
        {
            if (_semanticCurrentChild is ITwinSetsSemanticChild child)
            {
                child.InvokeTwinSetsSemanticCommand(command);
                return;
            }
            switch (command)
            {
                case "create": btnNew_Click(btnNew, EventArgs.Empty); break;
                case "createGlobal": mnuCreateGlobal_Click(mnuCreateGlobal, EventArgs.Empty); break;
                case "createFromSelection": mnuCreateFromSel_Click(mnuCreateFromSel, EventArgs.Empty); break;
                case "clone": btnClone_Click(btnClone, EventArgs.Empty); break;
                case "merge":
                    if (string.IsNullOrEmpty(_semanticMergeTarget)) throw new InvalidOperationException("Select a merge target first.");
                    // Reuses the drop-down click path with a throwaway menu item that carries the
                    // target text, so the confirmation box still appears.
                    btnMergeTo_DropDownItemClicked(btnMergeTo, new ToolStripItemClickedEventArgs(new ToolStripMenuItem(_semanticMergeTarget)));
                    break;
                case "delete": btnDelete_Click(btnDelete, EventArgs.Empty); break;
                case "refresh": break;
                case "close": Close(); break;
                default: throw new InvalidOperationException("Unsupported Twin Sets command '" + command + "'.");
            }
        }

        /// <summary>
        /// First half of an interaction-driven open. Only the current owner may reserve, and
        /// PrepareSemanticChildOpen checks the command and records the operation. A new GUID in "N"
        /// form (32 hex digits) becomes the token.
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
        /// Second half of the open. It runs the reserved command only if the owner, reservation
        /// owner, token and pending mode all still match, and returns false instead of throwing
        /// otherwise. True means the handler was started, not that a dialog opened.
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
                _semanticInvokingChildOpenReservation = "";
            }
        }

        /// <summary>
        /// Drops a pending reservation only when both the interaction and the token match. A
        /// mismatch is ignored, so a late cancel cannot clear a newer reservation.
        /// </summary>
        public void CancelTwinSetsSemanticChildOpen(string interactionId, string reservation)
        {
            if (_semanticChildOpenReservationOwner != interactionId ||
                _semanticChildOpenReservation != reservation)
                return;
            CancelPendingSemanticChildOpen();
        }

        /// <summary>
        /// Returns the current dialog's completion task, or an already completed task when no
        /// dialog is tracked, so awaiting it does not wait when the form is idle.
        /// </summary>
        public System.Threading.Tasks.Task GetTwinSetsSemanticChildCompletion()
        {
            return _semanticCurrentChild != null &&
                   _semanticChildCompletions.TryGetValue(_semanticCurrentChild, out System.Threading.Tasks.TaskCompletionSource<bool> completion)
                ? completion.Task : System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Binding the same id again is allowed; a different id throws while an owner is set. The
        /// selection subscription is made once per binding and resets the revision to 0, so it
        /// counts only changes seen by this owner.
        /// </summary>
        public void BindTwinSetsSemanticInteractionOwner(string interactionId)
        {
            if (!string.IsNullOrEmpty(_semanticInteractionOwner) && _semanticInteractionOwner != interactionId) throw new InvalidOperationException("Twin Sets dialog is already owned by another interaction.");
            if (!_semanticSelectionRevisionSubscribed)
            {
                Interlocked.Exchange(ref _semanticSelectionRevision, 0);
                ArcGIS.Desktop.Mapping.Events.MapSelectionChangedEvent.Subscribe(OnTwinSetsSemanticSelectionChanged, false);
                _semanticSelectionRevisionSubscribed = true;
            }
            _semanticInteractionOwner = interactionId;
        }

        /// <summary>
        /// Returns true when the caller was the owner or nobody owns the form, and false when
        /// another interaction holds it. Closing a dialog opened for the interaction ends its
        /// ShowDialog and lets the handler's finally blocks reset state; a dialog the user opened
        /// stays open.
        /// </summary>
        public bool ReleaseTwinSetsSemanticInteractionOwner(string interactionId)
        {
            if (_semanticInteractionOwner != interactionId)
                return string.IsNullOrEmpty(_semanticInteractionOwner);
            Form activeChild = _semanticCurrentChild;
            if (activeChild != null && _semanticActiveChildOwnedByInteraction && !activeChild.IsDisposed)
                activeChild.Close();
            if (!string.IsNullOrEmpty(_semanticChildOpenReservationOwner))
                CancelPendingSemanticChildOpen();
            if (_semanticSelectionRevisionSubscribed)
            {
                ArcGIS.Desktop.Mapping.Events.MapSelectionChangedEvent.Unsubscribe(OnTwinSetsSemanticSelectionChanged);
                _semanticSelectionRevisionSubscribed = false;
            }
            _semanticInteractionOwner = "";
            return true;
        }

        private void OnTwinSetsSemanticSelectionChanged(ArcGIS.Desktop.Mapping.Events.MapSelectionChangedEventArgs args) => Interlocked.Increment(ref _semanticSelectionRevision);

        /// <summary>
        /// Checks and records a reservation. It throws if a dialog is open, another open is
        /// pending, or the mode is not one of the four dialog commands. The type is the parent's
        /// key for a set node or the node's own key, and a source name is kept only for a clone
        /// from a set node.
        /// </summary>
        private void PrepareSemanticChildOpen(string mode)
        {
            if (_semanticCreateChild != null || _semanticSelectionChild != null || !string.IsNullOrEmpty(_semanticPendingChildMode)) throw new InvalidOperationException("A Twin Sets child is already active or opening.");
            switch (mode) { case "create": case "createGlobal": case "createFromSelection": case "clone": break; default: throw new InvalidOperationException("Unsupported Twin Sets child-open command '" + mode + "'."); }
            TreeNode selected = tree.SelectedNode;
            _semanticOperationTypeId = selected?.Parent?.Name ?? selected?.Name ?? "";
            _semanticOperationSourceName = mode == "clone" && selected?.Parent != null ? selected.Text : "";
            _semanticChildOpenRequestedByInteraction = true;
            _semanticPendingChildMode = mode;
        }

        /// <summary>
        /// Moves an open from pending to open for a frmCreateAlternative: records the operation,
        /// clears the pending mode and transfers the interaction flag.
        /// RunContinuationsAsynchronously keeps code awaiting the completion from running inside
        /// EndSemanticChild's TrySetResult call.
        /// </summary>
        private bool BeginSemanticChild(frmCreateAlternative child, string mode, string reservation, string operationTypeId, string operationSourceName)
        {
            if (!CanBeginSemanticChild(reservation)) return false;
            _semanticOperationTypeId = operationTypeId;
            _semanticOperationSourceName = operationSourceName;
            _semanticCreateMode = mode;
            _semanticPendingChildMode = "";
            _semanticCreateChild = child;
            _semanticCurrentChild = child;
            _semanticActiveChildOwnedByInteraction = _semanticChildOpenRequestedByInteraction;
            _semanticChildOpenRequestedByInteraction = false;
            _semanticChildCompletions[child] = new System.Threading.Tasks.TaskCompletionSource<bool>(
                System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
            return true;
        }

        /// <summary>
        /// Same steps as the overload above, but tracks the dialog in _semanticSelectionChild.
        /// </summary>
        private bool BeginSemanticChild(frmCreateSelectionAlternative child, string mode, string reservation, string operationTypeId, string operationSourceName)
        {
            if (!CanBeginSemanticChild(reservation)) return false;
            _semanticOperationTypeId = operationTypeId;
            _semanticOperationSourceName = operationSourceName;
            _semanticCreateMode = mode;
            _semanticPendingChildMode = "";
            _semanticSelectionChild = child;
            _semanticCurrentChild = child;
            _semanticActiveChildOwnedByInteraction = _semanticChildOpenRequestedByInteraction;
            _semanticChildOpenRequestedByInteraction = false;
            _semanticChildCompletions[child] = new System.Threading.Tasks.TaskCompletionSource<bool>(
                System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
            return true;
        }

        /// <summary>
        /// Undoes BeginSemanticChild for this dialog only; the operation fields are cleared only
        /// while it is still the current dialog. The entry is removed before TrySetResult, so the
        /// dictionary keeps nothing for a closed dialog.
        /// </summary>
        private void EndSemanticChild(Form child)
        {
            if (_semanticCreateChild == child) _semanticCreateChild = null;
            if (_semanticSelectionChild == child) _semanticSelectionChild = null;
            if (_semanticCurrentChild == child)
            {
                _semanticCurrentChild = null;
                _semanticCreateMode = "";
                _semanticPendingChildMode = "";
                _semanticOperationTypeId = "";
                _semanticOperationSourceName = "";
                _semanticActiveChildOwnedByInteraction = false;
            }
            if (_semanticChildCompletions.TryGetValue(child,
                out System.Threading.Tasks.TaskCompletionSource<bool> completion))
            {
                _semanticChildCompletions.Remove(child);
                completion.TrySetResult(true);
            }
        }

        /// <summary>
        /// With no token (a toolbar click or a direct command), this is allowed only when no
        /// reservation is held. With a token, it must be the current token and its owner must still
        /// be the bound interaction.
        /// </summary>
        private bool CanBeginSemanticChild(string reservation)
        {
            return string.IsNullOrEmpty(reservation)
                ? string.IsNullOrEmpty(_semanticChildOpenReservation)
                : _semanticChildOpenReservation == reservation &&
                  _semanticChildOpenReservationOwner == _semanticInteractionOwner;
        }

        /// <summary>
        /// Runs in each open handler's outer finally, after the dialog has closed or the handler
        /// has returned early. It resets only its own attempt: a call without a token leaves a held
        /// reservation alone, and a call with a token leaves a different token alone.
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
        /// Same dispatch as the four open commands in InvokeTwinSetsSemanticCommand, reached only
        /// after PrepareSemanticChildOpen has accepted the command.
        /// </summary>
        private void InvokeReservedSemanticChildOpen(string command)
        {
            switch (command)
            {
                case "create": btnNew_Click(btnNew, EventArgs.Empty); break;
                case "createGlobal": mnuCreateGlobal_Click(mnuCreateGlobal, EventArgs.Empty); break;
                case "createFromSelection": mnuCreateFromSel_Click(mnuCreateFromSel, EventArgs.Empty); break;
                case "clone": btnClone_Click(btnClone, EventArgs.Empty); break;
                default: throw new InvalidOperationException("Unsupported Twin Sets child-open command '" + command + "'.");
            }
        }

        /// <summary>
        /// Clears the reservation and the recorded operation. The dialog references are left for
        /// EndSemanticChild to clear.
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
        /// Lists every type node in tree order with up to SemanticNameLimit set names, plus the
        /// full count and a truncation flag.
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
        /// Mirrors btnTwinAttribute_Click: true for a set whose type is Rule or has a value of at
        /// most 5. An empty setName, which means a type node is selected, gives false.
        /// </summary>
        private static bool IsAttributesAvailable(string typeId, string setName)
        {
            return !string.IsNullOrEmpty(setName) &&
                   Enum.TryParse(typeId, out WaterAlternativeType type) &&
                   ((int)type <= 5 ||
                    type == WaterAlternativeType.Rule);
        }

        /// <summary>
        /// Disposing the designer container also disposes the image list created in it.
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
        /// Designer layout. mnuCreateGlobal and mnuCreateFromSel sit in btnNew's drop-down, and
        /// btnNew_Click is wired to ButtonClick, so only the button face starts a create. Image
        /// indexes 0, 1 and 2 are the closed folder, open folder and set icons used when nodes are
        /// added.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAlternativeSet));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnNew = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuCreateFromSel = new System.Windows.Forms.ToolStripMenuItem();
            this.btnClone = new System.Windows.Forms.ToolStripButton();
            this.btnMergeTo = new System.Windows.Forms.ToolStripDropDownButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnTwinAttribute = new System.Windows.Forms.ToolStripButton();
            this.tree = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.mnuCreateGlobal = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnNew,
            this.btnClone,
            this.btnMergeTo,
            this.btnDelete,
            this.toolStripSeparator1,
            this.btnTwinAttribute});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(583, 27);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnNew
            // 
            this.btnNew.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuCreateGlobal,
            this.mnuCreateFromSel});
            this.btnNew.Image = ((System.Drawing.Image)(resources.GetObject("btnNew.Image")));
            this.btnNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(91, 24);
            this.btnNew.Text = "Create";
            this.btnNew.ButtonClick += new System.EventHandler(this.btnNew_Click);
            // 
            // mnuCreateFromSel
            // 
            this.mnuCreateFromSel.Name = "mnuCreateFromSel";
            this.mnuCreateFromSel.Size = new System.Drawing.Size(301, 26);
            this.mnuCreateFromSel.Text = "Create Twin Sets from Selection";
            this.mnuCreateFromSel.Click += new System.EventHandler(this.mnuCreateFromSel_Click);
            // 
            // btnClone
            // 
            this.btnClone.Image = ((System.Drawing.Image)(resources.GetObject("btnClone.Image")));
            this.btnClone.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClone.Name = "btnClone";
            this.btnClone.Size = new System.Drawing.Size(71, 24);
            this.btnClone.Text = "Clone";
            this.btnClone.Click += new System.EventHandler(this.btnClone_Click);
            // 
            // btnMergeTo
            // 
            this.btnMergeTo.Image = ((System.Drawing.Image)(resources.GetObject("btnMergeTo.Image")));
            this.btnMergeTo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMergeTo.Name = "btnMergeTo";
            this.btnMergeTo.Size = new System.Drawing.Size(104, 24);
            this.btnMergeTo.Text = "Merge to";
            this.btnMergeTo.DropDownOpening += new System.EventHandler(this.btnMergeTo_DropDownOpening);
            this.btnMergeTo.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.btnMergeTo_DropDownItemClicked);
            // 
            // btnDelete
            // 
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(77, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnTwinAttribute
            // 
            this.btnTwinAttribute.Image = ((System.Drawing.Image)(resources.GetObject("btnTwinAttribute.Image")));
            this.btnTwinAttribute.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTwinAttribute.Name = "btnTwinAttribute";
            this.btnTwinAttribute.Size = new System.Drawing.Size(132, 24);
            this.btnTwinAttribute.Text = "Twin Attributes";
            this.btnTwinAttribute.Click += new System.EventHandler(this.btnTwinAttribute_Click);
            // 
            // tree
            // 
            this.tree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tree.ImageIndex = 0;
            this.tree.ImageList = this.imageList1;
            this.tree.Location = new System.Drawing.Point(10, 27);
            this.tree.Name = "tree";
            this.tree.SelectedImageIndex = 0;
            this.tree.Size = new System.Drawing.Size(583, 385);
            this.tree.TabIndex = 1;
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "FolderClose");
            this.imageList1.Images.SetKeyName(1, "FolderOpen");
            this.imageList1.Images.SetKeyName(2, "Alternative");
            // 
            // mnuCreateGlobal
            // 
            this.mnuCreateGlobal.Name = "mnuCreateGlobal";
            this.mnuCreateGlobal.Size = new System.Drawing.Size(301, 26);
            this.mnuCreateGlobal.Text = "Create Global Twin Sets";
            this.mnuCreateGlobal.Click += new System.EventHandler(this.mnuCreateGlobal_Click);
            // 
            // frmAlternativeSet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(603, 424);
            this.Controls.Add(this.tree);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "frmAlternativeSet";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Twin Sets";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmAlternativeSet_KeyUp);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
