/*
 * Loads the simple control statements for one asset, or for the whole model when no asset id is
 * given, into a multi-line editor. It parses the text with SimpleControlService to validate it, to
 * open an add or edit child dialog, to zoom the map to a line's link or node, and to apply the
 * parsed list back to the model. Beside the buttons, an automation owner drives the same paths
 * through ISimpleControlSemanticParent. For that, each statement line is mapped to the UID of a
 * model control, and the map is captured after Init and after every apply. Any unannounced change
 * to the buffer, the model or the form drops the map. Child dialogs open in two steps:
 * ReserveChildOpen, then InvokeReservedChildOpen or CancelChildOpen. ChildCompletion finishes when
 * the child closes or the reservation ends, and a save or close run by InvokeCommand sets
 * _semanticExecuting so that nested commands are refused.
 */
using ArcGIS.Core.Data;
using CyneTra.AssetModule;
using CyneTra.Core;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Control = CyneTra.Core.Water.Control;

namespace CyneTra.ModelModule
{
    internal partial class frmSimpleControl : Form, ISimpleControlSemanticParent
    {
        /// <summary>
        /// One mapped statement in the editor. StartLine is the first line after the previous
        /// statement, so it also covers any blank or ';' comment lines above this statement. For
        /// example, with lines "; a", "X", "; b", "Y", entry X spans 0..1 and entry Y spans 2..3.
        /// </summary>
        private sealed class EditorEntry
        {
            /// <summary>
            /// Null for entries appended by an add dialog, because their control is not in the
            /// model until the next apply recaptures the map.
            /// </summary>
            public Guid? Uid;
            public string AssetId = "";
            public string Statement = "";
            public int StartLine;
            public int StatementLine;
        }

        /// <summary>
        /// Empty means the editor shows every control; otherwise the map only uses model controls
        /// whose AssetId equals this value.
        /// </summary>
        private string m_sAssetId;
        private int m_nAssetType;
        private WaterModelInfo m_pModelInfo;

        /// <summary>
        /// Set by edits after Init and cleared only by a successful save; FormClosing prompts to
        /// save only when it is set.
        /// </summary>
        private bool m_bDirty = false;

        /// <summary>
        /// True while Init loads the text, so the load's TextChanged neither marks the form dirty
        /// nor drops the map.
        /// </summary>
        private bool m_bInit = true;

        /// <summary>
        /// Entries in the same order as the statement lines; they are read only while
        /// _semanticMappingValid holds and IsSemanticMappingCurrent confirms it.
        /// </summary>
        private readonly List<EditorEntry> _semanticEntries = new();
        /// <summary>
        /// JSON of SimpleControlService.Read at capture time; IsSemanticMappingCurrent serializes
        /// again and compares, so any change to the model's controls drops the map.
        /// </summary>
        private string _semanticNativeState = "";
        /// <summary>
        /// Editor text at capture or after a known change; ReadState also returns it once the form
        /// is closed, when the text box can no longer be read.
        /// </summary>
        private string _semanticText = "";
        private string _semanticLaunchToken = "";
        private string _semanticChildMode = "";
        /// <summary>
        /// Token returned by ReserveChildOpen; it is empty when no reservation is open.
        /// </summary>
        private string _semanticReservation = "";
        /// <summary>
        /// Not empty between ReserveChildOpen and the matching invoke or cancel;
        /// EnsureSemanticReady refuses other commands while it is set.
        /// </summary>
        private string _semanticPendingCommand = "";
        /// <summary>
        /// Set only while InvokeReservedChildOpen runs a button handler, so that ShowSemanticChild
        /// can tell an automated open from a user click.
        /// </summary>
        private string _semanticExecutingReservation = "";
        /// <summary>
        /// Reference to the model's Controls collection at capture time; if the model swaps in a
        /// new collection, the map is dropped even when the contents serialize the same.
        /// </summary>
        private object _semanticAppliedCollection;
        private bool _semanticMappingValid;
        /// <summary>
        /// While true, TextChanged keeps the map, because the code that sets it updates
        /// _semanticEntries and _semanticText itself.
        /// </summary>
        private bool _semanticKnownTextChange;
        private Guid? _semanticSelectedUid;
        private frmSimpleControlEdit _semanticChild;
        /// <summary>
        /// Selection at reservation time; InvokeReservedChildOpen refuses to open the child if the
        /// user moved it in between.
        /// </summary>
        private int _semanticReservedSelectionStart;
        private int _semanticReservedSelectionLength;
        /// <summary>
        /// Finished when a child closes or a reservation ends without a child; a new source is made
        /// for each reservation or manual open.
        /// </summary>
        private TaskCompletionSource<bool> _semanticChildCompletion;
        /// <summary>
        /// Callback for the save or close being run by InvokeCommand; it returns an error message,
        /// and null or empty means the apply may go ahead. It is null for user clicks.
        /// </summary>
        private Func<string> _semanticAuthorizeApply;
        /// <summary>
        /// Bound once. When it returns false, commands stop, the form closes without a prompt and
        /// any open child is closed.
        /// </summary>
        private Func<bool> _semanticOwnerAvailability;
        /// <summary>
        /// True while an automated save or close runs, and also inside SaveData while an authorize
        /// callback is present; EnsureSemanticCommandAvailable throws while it is set.
        /// </summary>
        private bool _semanticExecuting;
        private string _semanticLastError;
        private bool _semanticApplied;
        private bool _semanticCancelled;
        private bool _semanticClosed;
        private bool _semanticDiscard;

        public frmSimpleControl()
        {
            InitializeComponent();

            // Raises the editor's text length limit through a native call on its handle, so that
            // long control lists can be loaded.
            CyneTra.Core.Utl.WinAPI.SetControlTextLimit(txtControls.Handle, 1000000);
        }

        /// <summary>
        /// Prepares the form before it is shown. The model and asset scope are stored, the text is
        /// loaded with m_bInit raised so the load counts as clean, and the semantic map is captured
        /// from that text. It returns ReadData's result.
        /// </summary>
        public bool Init(WaterModelInfo pModelInfo, int nAssetType = -1, string sAssetId = "", string launchToken = "")
        {
            m_bInit = true;
            m_pModelInfo = pModelInfo;
            m_sAssetId = sAssetId;
            m_nAssetType = nAssetType;
            _semanticLaunchToken = launchToken ?? "";

            // Clear is offered only when the editor is scoped to one asset.
            btnClear.Visible = !string.IsNullOrEmpty(sAssetId);

            var bRes = ReadData();

            m_bDirty = false;

            m_bInit = false;

            btnSave.Enabled = false;
            // Runs after the text is loaded, because the map compares the buffer with
            // SimpleControlService.GetEditorText for the same model and asset.
            CaptureSemanticMapping();

            return bRes;
        }

        /// <summary>
        /// Replaces the buffer with the service's editor text and scrolls to the top; it always
        /// returns true.
        /// </summary>
        private bool ReadData()
        {
            txtControls.Text = SimpleControlService.GetEditorText(m_pModelInfo, m_sAssetId);
            txtControls.SelectionStart = 0;
            txtControls.ScrollToCaret();

            return true;
        }

        private void txtControls_MouseClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Parses the buffer into pControlList with SimpleControlService.TryParse, against the
        /// model currently held by ModelService, passing nLineIndex through (-1 unless a caller
        /// passes a line). Empty text counts as valid and leaves the list unchanged. On a parse
        /// failure the message is stored as the last error and shown, through a MessageBox when no
        /// model is loaded and through the application's message service otherwise.
        /// </summary>
        private bool Validate(List<Control> pControlList, int nLineIndex = -1)
        {
            var sControls = txtControls.Text;
            if (string.IsNullOrEmpty(sControls))
                return true;

            var pLines = txtControls.Lines;
            if (pLines == null || pLines.Length < 1)
                return true;

            var pCurModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (!SimpleControlService.TryParse(pCurModelInfo, pLines, pControlList, out var errorMessage, nLineIndex))
            {
                _semanticLastError = errorMessage;
                if (pCurModelInfo == null)
                    MessageBox.Show(errorMessage);
                else
                    CyneTra.Application.ServiceModule.ShowMsg(errorMessage, CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }

            return true;
        }

        private void btnValidate_Click(object sender, EventArgs e)
        {
            var sControls = txtControls.Text;
            if (string.IsNullOrEmpty(sControls))
                return;

            var pLines = txtControls.Lines;
            if (pLines == null)
                return;

            // Returns silently when there are no lines; the success message is shown only after a
            // full parse passes.
            var nCount = pLines.ToList().Count;
            if (nCount < 1)
                return;

            var pControlList = new List<Control>();
            if (Validate(pControlList))
            {
                MessageBox.Show("Simple controls have been successfully validated.", "Simple Controls");
            }
        }

        /// <summary>
        /// Applies the buffer to the model and returns whether it did. The steps run in order:
        /// owner check, full parse, model present, authorization, Apply, then map recapture. Any
        /// failing step returns false with the last error set. When a callback is given,
        /// _semanticExecuting is raised so the callback cannot start another command, and the
        /// earlier value is restored on every exit.
        /// </summary>
        internal bool SaveData(Func<string> authorizeApply = null)
        {
            var priorExecuting = _semanticExecuting;
            if (authorizeApply != null)
                _semanticExecuting = true;
            try
            {
                if (SemanticOwnerUnavailable())
                    return false;

                var pControlList = new List<Control>();
                if (Validate(pControlList))
                {
                    var pModelInfo = Application.ModelService.GetInstance().ModelInfo;
                    if (pModelInfo == null)
                    {
                        _semanticLastError = "Digital twin information is empty.";
                        MessageBox.Show("Digital twin information is empty.");
                        return false;
                    }

                    if (!AuthorizeSemanticApply(authorizeApply))
                        return false;

                    // Apply uses the model held by ModelService, and m_sAssetId scopes it to one
                    // asset when set.
                    SimpleControlService.Apply(pModelInfo, pControlList, m_sAssetId);
                    _semanticApplied = true;
                    // Passing the parsed list pairs each statement line with the control parsed
                    // from it, so the map does not depend on the buffer matching the service's
                    // regenerated text.
                    CaptureSemanticMapping(pControlList);

                    return true;
                }

                return false;
            }
            finally
            {
                _semanticExecuting = priorExecuting;
            }
        }

        /// <summary>
        /// The user-facing save. Any answer other than Yes is recorded as cancelled, and dirty
        /// state is cleared only when SaveData succeeds.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (SemanticOwnerUnavailable())
                return;

            // Null for a normal click; InvokeCommand sets it only for the length of an automated
            // save.
            var apply = _semanticAuthorizeApply;
            var res = MessageBox.Show("Do you want to overwrite your current controls?", "Simple Controls", MessageBoxButtons.YesNoCancel);
            if (res != DialogResult.Yes)
            {
                _semanticCancelled = true;
            }
            else
            {
                if (SaveData(apply))
                {
                    m_bDirty = false;
                    btnSave.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Decides whether the form may close. If the owner is gone, the child is closed as not OK
        /// and the form closes with no prompt; a discard or a clean buffer also closes silently.
        /// Otherwise Yes saves, and a failed save keeps the form open. Cancel keeps it open, No
        /// closes and drops the edits, and both are recorded as cancelled.
        /// </summary>
        private void frmSimpleControl_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (SemanticOwnerUnavailable())
            {
                _semanticDiscard = true;
                if (_semanticChild != null)
                {
                    _semanticChild.m_bOK = false;
                    _semanticChild.Close();
                }

                return;
            }

            if (_semanticDiscard)
                return;
            if (!m_bDirty)
                return;

            var apply = _semanticAuthorizeApply;
            var res = MessageBox.Show("Do you want to save changes of the control data?", "Simple Controls", MessageBoxButtons.YesNoCancel);
            if (res == DialogResult.Yes)
            {
                if (!SaveData(apply))
                {
                    e.Cancel = true;
                    return;
                }

                m_bDirty = false;

                // Logged only after a save made from the close prompt.
                Application.Logger.AddLog(CyneTra.Core.Info.LogArea.Edit, CyneTra.Core.Info.LogAction.Save, "Simple Control", "", "Edit simple control.");
            }
            else if (res == DialogResult.Cancel)
            {
                _semanticCancelled = true;
                e.Cancel = true;
            }
            else
                _semanticCancelled = true;
        }

        /// <summary>
        /// Any edit after Init enables Save and marks the form dirty. An edit not announced through
        /// _semanticKnownTextChange, such as typing or Clear, also drops the map, because line
        /// numbers and statements may no longer match the entries.
        /// </summary>
        private void txtControls_TextChanged(object sender, EventArgs e)
        {
            if (m_bInit)
                return;

            if (!_semanticKnownTextChange)
                InvalidateSemanticMapping();
            btnSave.Enabled = true;
            m_bDirty = true;
        }

        /// <summary>
        /// Parses only the line under the caret and opens the child dialog on the first control it
        /// yields. Nothing happens if the parse fails, yields nothing, or the child's Init refuses
        /// the control.
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (SemanticOwnerUnavailable())
                return;

            var sControls = txtControls.Text;
            if (string.IsNullOrEmpty(sControls))
                return;

            var nLineIndex = txtControls.GetLineFromCharIndex(txtControls.SelectionStart);

            var pControlList = new List<Control>();
            if (Validate(pControlList, nLineIndex))
            {
                if (pControlList != null && pControlList.Count > 0)
                {
                    var frm = new frmSimpleControlEdit();
                    if (!frm.Init(!string.IsNullOrEmpty(m_sAssetId), m_nAssetType, pControlList[0]))
                        return;

                    ShowSemanticChild(frm, "edit", nLineIndex);
                }
            }
        }

        /// <summary>
        /// Clearing raises TextChanged, which marks the form dirty and drops the map.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            txtControls.Clear();
        }

        /// <summary>
        /// Opens the child on a new control, preset to the editor's asset id when the editor is
        /// scoped to one asset.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (SemanticOwnerUnavailable())
                return;

            var frm = new frmSimpleControlEdit();
            
            var pControl = new Control();
            if (!string.IsNullOrEmpty(m_sAssetId))
            {
                pControl.AssetId = m_sAssetId;
            }

            if (!frm.Init(!string.IsNullOrEmpty(m_sAssetId), m_nAssetType, pControl))
                return;

            ShowSemanticChild(frm, "add", -1);
        }

        private void frmSimpleControl_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set on the form, so F1 is seen here even while the text box has focus.
            if (e.KeyCode == Keys.F1)
                CyneTra.AssetModule.AssetModule.ShowHelp(this, 26);
        }

        /// <summary>
        /// Parses the caret line and treats its AssetId as a link id. FindLink resolves it to an
        /// asset type and asset id, and the matching map feature is then selected and loaded into
        /// the property window. Every failed lookup returns quietly.
        /// </summary>
        private async void btnZoomLink_Click(object sender, EventArgs e)
        {
            var sControls = txtControls.Text;
            if (string.IsNullOrEmpty(sControls))
                return;

            var nLineIndex = txtControls.GetLineFromCharIndex(txtControls.SelectionStart);

            var pList = new List<Control>();
            if (!Validate(pList, nLineIndex))
                return;

            if (pList == null || pList.Count < 1)
                return;

            var sID = pList[0].AssetId;
            if (string.IsNullOrEmpty(sID))
                return;

            var pModelInfo = Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
                return;

            var sAssetID = "";
            var nType = -1;
            var sFromID = "";
            var sToID = "";
            if (!pModelInfo.FindLink(sID, ref nType, ref sAssetID, ref sFromID, ref sToID))
                return;

            if (nType < 0)
            {
                return;
            }

            var pFeature = await CyneTra.AssetModule.AssetModule.SelectAssetByID(nType, sAssetID, true);
            if (pFeature != null)
            {
                var sLayer = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nType).LayerName;
                await DocWinProperty.Instance.ReadAssetData(nType, sAssetID, pFeature, sLayer);
            }
        }

        /// <summary>
        /// Same flow as the link zoom, but it uses the parsed control's NodeId and FindNode.
        /// </summary>
        private async void btnZoomNode_Click(object sender, EventArgs e)
        {
            var sControls = txtControls.Text;
            if (string.IsNullOrEmpty(sControls))
                return;

            var nLineIndex = txtControls.GetLineFromCharIndex(txtControls.SelectionStart);

            var pList = new List<Control>();
            if (!Validate(pList, nLineIndex))
                return;

            if (pList == null || pList.Count < 1)
                return;

            var sID = pList[0].NodeId;
            if (string.IsNullOrEmpty(sID))
                return;

            var pModelInfo = Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
                return;

            var sAssetID = "";
            var nType = -1;
            if (!pModelInfo.FindNode(sID, ref nType, ref sAssetID))
                return;

            if (nType < 0)
            {
                return;
            }

            var pFeature = await CyneTra.AssetModule.AssetModule.SelectAssetByID(nType, sAssetID, true);
            if (pFeature != null)
            {
                var sLayer = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nType).LayerName;
                await DocWinProperty.Instance.ReadAssetData(nType, sAssetID, pFeature, sLayer);
            }
        }

        public WaterModelInfo Model => m_pModelInfo;
        public int AssetType => m_nAssetType;
        public string AssetId => m_sAssetId;
        public string LaunchToken => _semanticLaunchToken;
        /// <summary>
        /// Already finished when no reservation or child was ever made, so callers that await it do
        /// not block.
        /// </summary>
        public Task ChildCompletion =>
            _semanticChildCompletion?.Task ?? Task.CompletedTask;

        /// <summary>
        /// Binds the owner check once. It throws while a save or close is running, on null, and on
        /// a second binding.
        /// </summary>
        public void SetOwnerAvailability(Func<bool> ownerIsAvailable)
        {
            EnsureSemanticCommandAvailable();
            if (ownerIsAvailable == null)
                throw new ArgumentNullException(nameof(ownerIsAvailable));
            if (_semanticOwnerAvailability != null)
                throw SemanticError("The Simple Control owner availability is already bound.");
            _semanticOwnerAvailability = ownerIsAvailable;
        }

        /// <summary>
        /// Snapshot for the automation owner. A selected UID is dropped when its entry is gone or
        /// the caret has left its statement line. Once closed or disposed, the cached text and a
        /// zero selection are returned instead of reading the text box. Controls are listed only
        /// while the map is current, and the child's own state is included when one is open.
        /// </summary>
        public SimpleControlParentSemanticState ReadState()
        {
            var mapped = IsSemanticMappingCurrent();
            if (mapped && _semanticSelectedUid != null)
            {
                var selected = _semanticEntries.SingleOrDefault(e => e.Uid == _semanticSelectedUid);
                if (selected == null ||
                    txtControls.GetLineFromCharIndex(txtControls.SelectionStart) != selected.StatementLine)
                    _semanticSelectedUid = null;
            }

            var otherwiseClosed = _semanticClosed || IsDisposed;
            return new SimpleControlParentSemanticState
            {
                MappingValid = mapped,
                SelectedControlUid = _semanticSelectedUid,
                EditorText = otherwiseClosed ? _semanticText : txtControls.Text,
                SelectionStart = otherwiseClosed ? 0 : txtControls.SelectionStart,
                SelectionLength = otherwiseClosed ? 0 : txtControls.SelectionLength,
                Dirty = m_bDirty,
                Executing = _semanticExecuting,
                ChildOpening = !string.IsNullOrEmpty(_semanticPendingCommand),
                ChildOpen = _semanticChild != null,
                ChildMode = _semanticChildMode,
                Child = _semanticChild?.ReadSemanticState(),
                Controls = mapped
                    ? _semanticEntries.Select(e => new SimpleControlSemanticControlInfo
                        {
                            ControlUid = e.Uid,
                            AssetId = e.AssetId,
                            Statement = e.Statement
                        }).ToArray()
                    : Array.Empty<SimpleControlSemanticControlInfo>(),
                LastError = _semanticLastError,
                Applied = _semanticApplied,
                Cancelled = _semanticCancelled,
                Closed = _semanticClosed || IsDisposed
            };
        }

        /// <summary>
        /// With a child open, the id and value go to the child. Otherwise only "selectedControlUid"
        /// is accepted, with a nonzero GUID that belongs to a current entry. Selecting it
        /// highlights the whole statement line, so the caret check in GetSelectedSemanticEntry
        /// passes. Entries appended by add have no UID and cannot be selected until the next apply.
        /// </summary>
        public void SetValue(string id, string value)
        {
            EnsureSemanticCommandAvailable();
            EnsureSemanticReady(allowChild: true);
            ResetSemanticResult();
            if (_semanticChild != null)
            {
                try { _semanticChild.SetSemanticValue(id, value); }
                catch (Exception error) { _semanticLastError = error.Message; throw; }
                return;
            }
            // A bad value for the known id gets an "invalidValue" diagnostic; an unknown id gets
            // the plain error.
            if (id != "selectedControlUid" ||
                !Guid.TryParse(value, out var uid) || uid == Guid.Empty)
            {
                var error = SemanticError("Select a nonempty current control UID.");
                throw id == "selectedControlUid"
                    ? SimpleControlSemanticDiagnostic.Value(error, "invalidValue",
                        "a nonzero UID accepted by native Guid.TryParse, from current controls", value)
                    : error;
            }
            var entry = _semanticEntries.SingleOrDefault(item => item.Uid == uid);
            if (entry == null)
                throw SimpleControlSemanticDiagnostic.Value(
                    SemanticError("The control UID is stale or does not belong to this editor."),
                    "unknown", "a current control UID belonging to this editor", value);
            _semanticSelectedUid = uid;
            txtControls.SelectionStart = txtControls.GetFirstCharIndexFromLine(entry.StatementLine);
            txtControls.SelectionLength = txtControls.Lines[entry.StatementLine].Length;
            txtControls.ScrollToCaret();
        }

        /// <summary>
        /// First step of an automated child open. It needs a current map, no open child and no
        /// pending open, and for "edit" a selected entry whose statement line holds the caret. It
        /// records the selection and a fresh completion source, and returns a new 32-hex-digit
        /// token.
        /// </summary>
        public string ReserveChildOpen(string command)
        {
            EnsureSemanticCommandAvailable();
            EnsureSemanticReady(allowPending: false);
            if (command is not ("add" or "edit"))
                throw SemanticError("Unsupported Simple Control child command.");
            if (command == "edit")
                GetSelectedSemanticEntry();
            ResetSemanticResult();
            _semanticReservation = Guid.NewGuid().ToString("N");
            _semanticPendingCommand = command;
            _semanticChildMode = command;
            _semanticReservedSelectionStart = txtControls.SelectionStart;
            _semanticReservedSelectionLength = txtControls.SelectionLength;
            _semanticChildCompletion =
                new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            return _semanticReservation;
        }

        /// <summary>
        /// Second step. A wrong token or command returns false and leaves the reservation in place.
        /// Otherwise the selection must be unchanged, and the matching button handler runs, which
        /// blocks until the child dialog closes. The reservation is always ended afterwards, which
        /// also finishes ChildCompletion when the handler returned early without showing a child.
        /// </summary>
        public bool InvokeReservedChildOpen(string reservation, string command)
        {
            EnsureSemanticCommandAvailable();
            if (string.IsNullOrEmpty(reservation) || reservation != _semanticReservation ||
                command != _semanticPendingCommand)
                return false;
            try
            {
                EnsureSemanticReady(allowPending: true);
                if (txtControls.SelectionStart != _semanticReservedSelectionStart ||
                    txtControls.SelectionLength != _semanticReservedSelectionLength)
                    throw SemanticError("The Simple Control selection changed while the child was opening.");
                if (command == "edit")
                    GetSelectedSemanticEntry();
                _semanticExecutingReservation = reservation;
                // Cleared before the handler runs, because ShowSemanticChild later calls
                // EnsureSemanticReady without allowing a pending open.
                _semanticPendingCommand = "";
                if (command == "add") btnAdd_Click(btnAdd, EventArgs.Empty);
                else btnEdit_Click(btnEdit, EventArgs.Empty);
                return true;
            }
            catch (Exception error)
            {
                _semanticLastError = error.Message;
                throw;
            }
            finally
            {
                _semanticExecutingReservation = "";
                CancelSemanticChildOpen(reservation);
            }
        }

        public void CancelChildOpen(string reservation)
        {
            EnsureSemanticCommandAvailable();
            CancelSemanticChildOpen(reservation);
        }

        /// <summary>
        /// Ends the reservation only when the token matches and is not empty. The mode and
        /// completion are left alone while a child is showing, because ShowSemanticChild finishes
        /// them when the child closes.
        /// </summary>
        private void CancelSemanticChildOpen(string reservation)
        {
            if (reservation != _semanticReservation || string.IsNullOrEmpty(reservation))
                return;
            _semanticReservation = "";
            _semanticPendingCommand = "";
            if (_semanticChild == null)
            {
                _semanticChildMode = "";
                _semanticChildCompletion?.TrySetResult(true);
            }
        }

        /// <summary>
        /// Runs one named command and returns the state afterwards, even after the form closed.
        /// "childCancel" and "discard" skip the map check so they still work on a stale map, and
        /// "discard" refuses while a child is open. "save" and "close" install authorizeApply and
        /// raise _semanticExecuting only for this call, so the save or close prompt runs with the
        /// callback. The earlier values are restored on every exit.
        /// </summary>
        public SimpleControlParentSemanticState InvokeCommand(
            string command, Func<string> authorizeApply = null)
        {
            EnsureSemanticCommandAvailable();
            var priorAuthorizeApply = _semanticAuthorizeApply;
            var priorExecuting = _semanticExecuting;
            // Runs before the try, so a command that then fails reports only its own error.
            ResetSemanticResult();
            try
            {
                if (command == "childCancel")
                {
                    if (_semanticChild == null)
                        throw SemanticError("No Simple Control child is open.");
                    _semanticChild.InvokeSemanticCommand(command);
                    _semanticCancelled = true;
                }
                else if (command == "discard")
                {
                    if (_semanticChild != null)
                        throw SemanticError("Close the Simple Control child before discarding the parent.");
                    CancelSemanticChildOpen(_semanticReservation);
                    // Makes FormClosing skip the save prompt.
                    _semanticDiscard = true;
                    _semanticCancelled = true;
                    Close();
                }
                else
                {
                    EnsureSemanticReady(command == "childAccept");
                    switch (command)
                    {
                        case "childAccept":
                            if (_semanticChild == null)
                                throw SemanticError("No Simple Control child is open.");
                            _semanticChild.InvokeSemanticCommand(command);
                            break;
                        case "remove":
                            RemoveSelectedSemanticEntry();
                            break;
                        case "save":
                        case "close":
                            _semanticAuthorizeApply = authorizeApply;
                            _semanticExecuting = true;
                            if (command == "save")
                                btnSave_Click(btnSave, EventArgs.Empty);
                            else
                                Close();
                            break;
                        default:
                            throw SemanticError("Unsupported Simple Control command '" + command + "'.");
                    }
                }
            }
            catch (Exception error)
            {
                _semanticLastError = error.Message;
                throw;
            }
            finally
            {
                _semanticAuthorizeApply = priorAuthorizeApply;
                _semanticExecuting = priorExecuting;
            }

            return ReadState();
        }

        private void EnsureSemanticCommandAvailable()
        {
            if (_semanticExecuting)
                throw new InvalidOperationException("A Simple Control save or close is already executing.");
        }

        /// <summary>
        /// A manual save needs no authorization. An automated one is allowed only if the map is
        /// still current and the callback returns null or empty; its message becomes the last
        /// error.
        /// </summary>
        private bool AuthorizeSemanticApply(Func<string> authorizeApply)
        {
            if (authorizeApply == null)
                return true;
            if (!IsSemanticMappingCurrent())
            {
                _semanticLastError = "The native model or editor buffer changed before apply.";
                return false;
            }

            _semanticLastError = authorizeApply();
            return string.IsNullOrEmpty(_semanticLastError);
        }

        /// <summary>
        /// Rebuilds the map. Without an applied list, it uses the model's controls in scope, and
        /// only if the buffer still equals the service's editor text for this model and asset. Each
        /// statement line, meaning any line that is not blank and does not start with ';' after
        /// leading spaces, is paired in order with the next control. More statements than controls,
        /// fewer, or a control whose UID is empty or not unique in the model drops the map.
        /// </summary>
        private void CaptureSemanticMapping(IReadOnlyList<Control> applied = null)
        {
            _semanticEntries.Clear();
            _semanticSelectedUid = null;
            _semanticText = txtControls.Text;
            _semanticAppliedCollection = m_pModelInfo.Controls;
            _semanticNativeState = Newtonsoft.Json.JsonConvert.SerializeObject(
                SimpleControlService.Read(m_pModelInfo));
            _semanticMappingValid = true;
            // The asset filter applies only to the model's collection; an applied list is used as
            // given.
            var nativeControls = applied ?? (m_pModelInfo.Controls ?? new List<Control>())
                .Where(control => string.IsNullOrEmpty(m_sAssetId) || control.AssetId == m_sAssetId)
                .ToArray();

            var canMapBuffer =
                applied != null ||
                _semanticText == SimpleControlService.GetEditorText(m_pModelInfo, m_sAssetId);
            if (!canMapBuffer)
            {
                InvalidateSemanticMapping();
                return;
            }

            var lines = txtControls.Lines;
            var start = 0;
            var nativeIndex = 0;
            for (var line = 0; line < lines.Length; line++)
            {
                var trimmed = lines[line].TrimStart();
                if (string.IsNullOrWhiteSpace(lines[line]) || trimmed.StartsWith(";", StringComparison.Ordinal))
                    continue;
                if (nativeIndex >= nativeControls.Count)
                {
                    InvalidateSemanticMapping();
                    return;
                }

                var control = nativeControls[nativeIndex++];
                // Uniqueness is checked against the whole model collection, so a UID repeated
                // under another asset also drops the map.
                if (control.UID == Guid.Empty ||
                    m_pModelInfo.Controls.Count(item => item.UID == control.UID) != 1)
                {
                    InvalidateSemanticMapping();
                    return;
                }

                _semanticEntries.Add(new EditorEntry
                {
                    Uid = control.UID,
                    AssetId = control.AssetId,
                    Statement = lines[line],
                    StartLine = start,
                    StatementLine = line
                });
                // The next entry's span starts right after this statement, so blank and comment
                // lines between two statements belong to the later one.
                start = line + 1;
            }

            if (nativeIndex != nativeControls.Count)
                InvalidateSemanticMapping();
        }

        /// <summary>
        /// The map stays current only while the form is open, the owner is present, and
        /// ModelService still holds the same model. The model must also keep the same Controls
        /// collection instance, the buffer must equal _semanticText, and the serialized controls
        /// must equal the snapshot. The first failure drops the map until the next capture.
        /// </summary>
        private bool IsSemanticMappingCurrent()
        {
            if (!_semanticMappingValid)
                return false;
            if (_semanticClosed || IsDisposed || SemanticOwnerUnavailable() ||
                Application.ModelService.GetInstance()?.ModelInfo != m_pModelInfo ||
                !ReferenceEquals(_semanticAppliedCollection, m_pModelInfo.Controls) ||
                _semanticText != txtControls.Text ||
                _semanticNativeState != Newtonsoft.Json.JsonConvert.SerializeObject(
                    SimpleControlService.Read(m_pModelInfo)))
            {
                InvalidateSemanticMapping();
                return false;
            }
            return true;
        }

        /// <summary>
        /// With no binding the owner always counts as present. A missing owner also records an
        /// error and a cancelled result.
        /// </summary>
        private bool SemanticOwnerUnavailable()
        {
            if (_semanticOwnerAvailability == null || _semanticOwnerAvailability())
                return false;
            _semanticLastError = "The Simple Control automation owner is no longer running.";
            _semanticCancelled = true;
            return true;
        }

        private void InvalidateSemanticMapping()
        {
            _semanticMappingValid = false;
            _semanticSelectedUid = null;
        }

        /// <summary>
        /// Shared guard for commands. It requires a current map, and by default also no open child
        /// and no pending child open.
        /// </summary>
        private void EnsureSemanticReady(bool allowChild = false, bool allowPending = false)
        {
            if (!IsSemanticMappingCurrent())
                throw SemanticError("The Simple Control model or buffer mapping is stale; use the current native editor.");
            if (!allowChild && _semanticChild != null)
                throw SemanticError("A Simple Control child is already open.");
            if (!allowPending && !string.IsNullOrEmpty(_semanticPendingCommand))
                throw SemanticError("A Simple Control child is already opening.");
        }

        /// <summary>
        /// Returns the selected entry only if it still exists and the caret is on its statement
        /// line; otherwise it throws.
        /// </summary>
        private EditorEntry GetSelectedSemanticEntry()
        {
            var selected = _semanticSelectedUid == null
                ? null
                : _semanticEntries.SingleOrDefault(item => item.Uid == _semanticSelectedUid);
            if (selected == null ||
                txtControls.GetLineFromCharIndex(txtControls.SelectionStart) != selected.StatementLine)
                throw SemanticError("Select one current control UID before editing or removing it.");
            return selected;
        }

        /// <summary>
        /// Deletes the selected statement together with the blank and comment lines above it, then
        /// shifts later entries up. For example, with "; a", "X", "; b", "Y", removing X deletes
        /// two lines and moves Y to span 0..1. The text change is announced, so the map survives,
        /// while TextChanged still marks the form dirty.
        /// </summary>
        private void RemoveSelectedSemanticEntry()
        {
            var entry = GetSelectedSemanticEntry();
            var lines = txtControls.Lines.ToList();
            var count = entry.StatementLine - entry.StartLine + 1;
            lines.RemoveRange(entry.StartLine, count);
            _semanticKnownTextChange = true;
            try { txtControls.Lines = lines.ToArray(); }
            finally { _semanticKnownTextChange = false; }
            txtControls.Select(0, 0);
            _semanticEntries.Remove(entry);
            foreach (var later in _semanticEntries.Where(item => item.StatementLine > entry.StatementLine))
            {
                later.StartLine -= count;
                later.StatementLine -= count;
            }
            _semanticSelectedUid = null;
            // Keeps the buffer check in IsSemanticMappingCurrent passing after this announced
            // change.
            _semanticText = txtControls.Text;
        }

        /// <summary>
        /// Shows a child dialog modally and writes its statement back. An edit replaces the line at
        /// lineIndex, and an add appends a line. A user click ends any pending reservation and gets
        /// its own completion source, while an automated open reuses the reservation's source. The
        /// map is kept only if it was current before and after the dialog and, for an edit, an
        /// entry sits on that exact line. In every case the child slot is cleared and
        /// ChildCompletion finished on exit.
        /// </summary>
        private void ShowSemanticChild(
            frmSimpleControlEdit child, string command, int lineIndex)
        {
            var automaticChild = !string.IsNullOrEmpty(_semanticExecutingReservation);
            if (_semanticChild != null)
                throw SemanticError("A Simple Control child is already open.");
            ResetSemanticResult();
            if (!automaticChild)
                CancelSemanticChildOpen(_semanticReservation);
            if (!automaticChild || _semanticChildCompletion == null)
                _semanticChildCompletion =
                    new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var priorMapping = IsSemanticMappingCurrent();
            var entry = priorMapping && command == "edit"
                ? _semanticEntries.SingleOrDefault(item => item.StatementLine == lineIndex)
                : null;
            if (command == "edit" && entry == null)
                priorMapping = false;
            _semanticChild = child;
            _semanticChildMode = command;
            try
            {
                child.ShowDialog(this);
                if (!child.m_bOK)
                {
                    _semanticCancelled = true;
                    return;
                }
                if (SemanticOwnerUnavailable())
                    return;
                // For an automated open, a model or buffer change made while the dialog was up
                // throws here instead of writing into a stale editor.
                if (automaticChild)
                    EnsureSemanticReady(allowChild: true);
                priorMapping = priorMapping && IsSemanticMappingCurrent();
                _semanticKnownTextChange = priorMapping;
                try
                {
                    if (command == "edit")
                    {
                        var lines = txtControls.Lines;
                        lines[lineIndex] = child.m_sStatement;
                        txtControls.Lines = lines;
                    }
                    else
                        txtControls.Text =
                            string.IsNullOrEmpty(txtControls.Text)
                                ? child.m_sStatement
                                : txtControls.Text + Environment.NewLine + child.m_sStatement;
                }
                finally { _semanticKnownTextChange = false; }

                if (priorMapping)
                {
                    if (entry != null)
                    {
                        entry.Statement = child.m_sStatement;
                        entry.AssetId = child.ReadSemanticState().AssetId;
                        _semanticSelectedUid = entry.Uid;
                        // An automated edit reselects the statement line so that a following edit
                        // or remove passes the caret check.
                        if (automaticChild)
                        {
                            txtControls.SelectionStart = txtControls.GetFirstCharIndexFromLine(entry.StatementLine);
                            txtControls.SelectionLength = txtControls.Lines[entry.StatementLine].Length;
                        }
                    }
                    else
                    {
                        // The appended statement is the buffer's last line, so its entry spans
                        // just that line and carries no UID until the next apply.
                        var appended = txtControls.Lines.Length - 1;
                        _semanticEntries.Add(new EditorEntry
                        {
                            AssetId = child.ReadSemanticState().AssetId,
                            Statement = child.m_sStatement,
                            StartLine = appended,
                            StatementLine = appended
                        });
                        _semanticSelectedUid = null;
                        if (automaticChild)
                            txtControls.Select(0, 0);
                    }
                    _semanticText = txtControls.Text;
                }
            }
            catch (Exception error)
            {
                _semanticLastError = error.Message;
                throw;
            }
            finally
            {
                _semanticChild = null;
                _semanticChildMode = "";
                _semanticChildCompletion?.TrySetResult(true);
            }
        }

        private void ResetSemanticResult()
        {
            _semanticLastError = null;
            _semanticApplied = false;
            _semanticCancelled = false;
        }

        private InvalidOperationException SemanticError(string message)
        {
            _semanticLastError = message;
            return new InvalidOperationException(message);
        }

        /// <summary>
        /// Marks the form closed so ReadState uses the cached text, and ends any pending
        /// reservation so that ChildCompletion finishes.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _semanticClosed = true;
            CancelSemanticChildOpen(_semanticReservation);
            base.OnFormClosed(e);
        }
    }
}
