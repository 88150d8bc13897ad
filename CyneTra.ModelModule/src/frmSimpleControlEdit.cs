/*
 * Dialog for editing one simple control rule: a link, the status it gets (open, closed or a
 * numeric setting) and the condition that triggers it (node level below or above a value, elapsed
 * time or clock time). The caller constructs the form, calls Init with the lock flag, asset type
 * and Control, then reads m_bOK and m_sStatement after it closes. Each radio or text change
 * rebuilds the statement text through SimpleControlService.BuildStatement into the read-only
 * lblStatement box, and OK copies that text out. ReadSemanticState, SetSemanticValue and
 * InvokeSemanticCommand let other code read and drive the same controls by string ids, applying
 * the same availability rules as the visible UI, until the form closes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Core.Water;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Utl;
using Control = CyneTra.Core.Water.Control;

namespace CyneTra.ModelModule
{
    public partial class frmSimpleControlEdit : Form
    {
        /// <summary>
        /// Becomes true only when btnOK_Click passes validation; the form never sets DialogResult
        /// itself, so callers check this flag.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// Copied from lblStatement on a successful OK; stays empty on cancel.
        /// </summary>
        public string m_sStatement = "";
        /// <summary>
        /// Source rule, read only by ReadData; nothing shown here writes edits back into it.
        /// </summary>
        private Control m_pControl = null;
        private int m_nAssetType = -1;
        /// <summary>
        /// When true, the link type, link ID and link picker are disabled and the semantic setters
        /// refuse assetType and assetId.
        /// </summary>
        private bool m_bLinkLock = false;
        private bool bDirty = false;
        /// <summary>
        /// Set in OnFormClosed so the semantic methods reject calls on a closed form.
        /// </summary>
        private bool _semanticClosed;

        public frmSimpleControlEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fields must be assigned before the two helpers run: InitControl reads m_bLinkLock and
        /// ReadData reads m_nAssetType and m_pControl. pControl must not be null, since ReadData
        /// dereferences it. Returns true only if both helpers succeed.
        /// </summary>
        public bool Init(bool bLinkLock, int nAssetType, Control pControl)
        {
            m_nAssetType = nAssetType;
            m_bLinkLock = bLinkLock;
            m_pControl = pControl;

            if (InitControl())
            {
                if (ReadData())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Item order matters: indexes 0 to 3 (Pump, Valve, Pipe, Link) are what ReadData,
        /// cmbLinkType_SelectedIndexChanged and btnSelectLink_Click test.
        /// </summary>
        private bool InitControl() 
        {
            cmbLinkType.Items.Clear();
            cmbLinkType.Items.Add("Pump");
            cmbLinkType.Items.Add("Valve");
            cmbLinkType.Items.Add("Pipe");
            cmbLinkType.Items.Add("Link");
            // Selecting index 0 on a freshly cleared list raises SelectedIndexChanged, so
            // optStatusSetting is enabled before ReadData picks the real type.
            cmbLinkType.SelectedIndex = 0;

            lblLink.Enabled = !m_bLinkLock;
            cmbLinkType.Enabled = !m_bLinkLock;
            txtLinkID.Enabled = !m_bLinkLock;
            btnSelectLink.Enabled = !m_bLinkLock;

            return true;
        }

        private bool ReadData()
        {
            // Any asset type other than pump, valve or pipe falls through to index 3, the generic
            // Link entry.
            if (m_nAssetType == (int)WaterAssetType.Pump)
            {
                cmbLinkType.SelectedIndex = 0;
            }
            else if (m_nAssetType == (int)WaterAssetType.Valve)
            { 
                cmbLinkType.SelectedIndex = 1;
            }
            else if ( m_nAssetType == (int)WaterAssetType.Pipe)
            {
                cmbLinkType.SelectedIndex = 2;
            }
            else
            {
                cmbLinkType.SelectedIndex = 3;
            }
            txtLinkID.Text = m_pControl.AssetId;

            // Cleared first so an Open or Closed rule leaves no stale number in the setting box.
            txtSetting.Text = "";
            // A Setting of exactly 0 reads as Closed and exactly 1 as Open; anything else, e.g.
            // 0.75, selects Setting and shows "0.75" in txtSetting.
            if (m_pControl.Setting == 0) //close
            {
                // Checking a radio fires its CheckedChanged handler, so the statement and field
                // visibility are refreshed while the form is still being filled; later handlers
                // rebuild it once more fields are loaded.
                optStatusClose.Checked = true;
            }
            else if (m_pControl.Setting == 1) //open
            {
                optStatusOpen.Checked = true;
            }
            else // given value in here
            {
                optStatusSetting.Checked = true;
                txtSetting.Text = m_pControl.Setting.ToString();
            }

            // With no default branch, a control type outside these four leaves every condition
            // radio unchecked.
            switch (m_pControl.ControlType)
            { 
                case ControlType.Low:
                    optTypeLow.Checked = true;
                    break;
                case ControlType.Hi:
                    optTypeHi.Checked = true;
                    break;
                case ControlType.Time:
                    optTypeTime.Checked = true;
                    break;
                case ControlType.ClockTime:
                    optTypeClocktime.Checked = true;
                    break;
            }
            txtNodeID.Text = m_pControl.NodeId;
            txtLevel.Text = m_pControl.NodeSetting.ToString();
            // The same Time value is formatted into both boxes by two helpers; only the box
            // matching the chosen condition is visible, so switching condition shows a ready
            // value.
            txtTime.Text = ModelUtl.GetControlTime(m_pControl.Time);
            txtClocktime.Text = ModelUtl.GetClockTime(m_pControl.Time);

            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtLinkID.Text))
            {
                ServiceModule.ShowMsg("Link ID is empty.", MessageCategory.Warning, null);
                return;
            }

            // A node is only required for level conditions; time-based rules skip this check.
            if (optTypeHi.Checked || optTypeLow.Checked)
            {
                if (string.IsNullOrEmpty(txtNodeID.Text))
                {
                    ServiceModule.ShowMsg("Node ID is empty.", MessageCategory.Warning, null);
                    return;
                }
            }
            // Taken from the built statement text rather than rebuilt from the raw fields.
            m_sStatement = lblStatement.Text;
            m_bOK = true;
            // Closing triggers OnFormClosed, which marks the semantic interface closed.
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();

        }

        /// <summary>
        /// The Setting status is allowed for Pump (0), Valve (1) and Link (3) and disabled only for
        /// Pipe (2).
        /// </summary>
        private void cmbLinkType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbLinkType.SelectedIndex == 0 || cmbLinkType.SelectedIndex == 1)
            {
                optStatusSetting.Enabled = true;
            }
            else if (cmbLinkType.SelectedIndex == 3)
            {
                optStatusSetting.Enabled = true;
            }
            else
            {
                optStatusSetting.Enabled = false;
            }
        }

        /// <summary>
        /// Unchecking one radio and checking another fires CheckedChanged on both, so these
        /// handlers may run twice per click; each run leaves the same result.
        /// </summary>
        private void optStatusOpen_CheckedChanged(object sender, EventArgs e)
        {
            txtSetting.Visible = optStatusSetting.Checked;
            SetStatement();
        }

        private void optStatusClose_CheckedChanged(object sender, EventArgs e)
        {
            txtSetting.Visible = optStatusSetting.Checked;
            SetStatement();
        }

        private void optStatusSetting_CheckedChanged(object sender, EventArgs e)
        {
            txtSetting.Visible = optStatusSetting.Checked;
            SetStatement();
        }

        /// <summary>
        /// Shows only the time box for the chosen time condition, and enables the node ID, node
        /// picker and level box only for the below or above conditions.
        /// </summary>
        private void SetControlTypeStatus()
        {
            txtTime.Visible = optTypeTime.Checked;
            txtClocktime.Visible = optTypeClocktime.Checked;


            lblNode.Enabled = optTypeLow.Checked || optTypeHi.Checked;
            txtNodeID.Enabled = optTypeLow.Checked || optTypeHi.Checked;
            btnSelectNode.Enabled = optTypeLow.Checked || optTypeHi.Checked;
            txtLevel.Visible = optTypeLow.Checked || optTypeHi.Checked;
        }

        private void optTypeTime_CheckedChanged(object sender, EventArgs e)
        {
            SetControlTypeStatus();
            SetStatement();
        }

        private void optTypeClocktime_CheckedChanged(object sender, EventArgs e)
        {
            SetControlTypeStatus();
            SetStatement();
        }

        private void optTypeLow_CheckedChanged(object sender, EventArgs e)
        {
            SetControlTypeStatus();
            SetStatement();
        }

        private void optTypeHi_CheckedChanged(object sender, EventArgs e)
        {
            SetControlTypeStatus();
            SetStatement();
        }

        private void btnSelectLink_Click(object sender, EventArgs e)
        {
            // Default filter applies to index 3, the generic Link entry; the other indexes narrow
            // the picker to one asset kind.
            AssetIDType nType = AssetIDType.WaterAll | AssetIDType.WaterPolygon;
            if (cmbLinkType.SelectedIndex == 0)
            {
                nType = AssetIDType.WaterPump;
            }
            else if (cmbLinkType.SelectedIndex == 1)
            {
                nType = AssetIDType.WaterValve;
            }
            else if (cmbLinkType.SelectedIndex == 2)
            {
                nType = AssetIDType.WaterPipe;
            }

            // The prompt is shown before the interactive pick starts.
            ServiceModule.ShowMsg("Please select a link.", MessageCategory.Warning, null);

            // Writing the picked ID raises txtLinkID_TextChanged, which rebuilds the statement.
            txtLinkID.Text = AssetModule.AssetModule.GetLiveSelectAsset(this, nType);
        }

        private void btnSelectNode_Click(object sender, EventArgs e)
        {
            AssetIDType nType = AssetIDType.WaterNode;

            ServiceModule.ShowMsg("Please select a node.", MessageCategory.Warning, null);

            // Same flow as the link picker, limited to nodes; the new text fires
            // txtNodeID_TextChanged.
            txtNodeID.Text = AssetModule.AssetModule.GetLiveSelectAsset(this, nType);
        }

        /// <summary>
        /// Maps the checked radios to enum values, using None for status and null for control type
        /// when nothing is checked, and passes the text fields unparsed; the builder decides how
        /// empty or malformed text appears in the statement.
        /// </summary>
        private void SetStatement()
        {
            TextBox ctlEdit = lblStatement;
            SimpleControlStatementInfo info = new SimpleControlStatementInfo
            {
                AssetId = txtLinkID.Text,
                Status = optStatusClose.Checked ? SimpleControlStatus.Closed : (optStatusOpen.Checked ? SimpleControlStatus.Open : optStatusSetting.Checked ? SimpleControlStatus.Setting : SimpleControlStatus.None),
                Setting = txtSetting.Text,
                ControlType = optTypeLow.Checked ?  ControlType.Low : optTypeHi.Checked ? ControlType.Hi : optTypeTime.Checked ? ControlType.Time : optTypeClocktime.Checked ? ControlType.ClockTime : null,
                NodeId = txtNodeID.Text,
                Level = txtLevel.Text,
                Time = txtTime.Text,
                ClockTime = txtClocktime.Text
            };

            ctlEdit.Text = SimpleControlService.BuildStatement(info);
        }

        private void txtLinkID_TextChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void txtSetting_TextChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void txtTime_TextChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void txtClocktime_TextChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void txtNodeID_TextChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        private void txtLevel_TextChanged(object sender, EventArgs e)
        {
            SetStatement();
        }

        /// <summary>
        /// Builds a string snapshot of the form. Labels differ from the visible captions ("Below",
        /// "Above", "Timer", "TimeOfDay"), and these are the exact values SetSemanticValue accepts.
        /// Statuses omits "Setting" while optStatusSetting is disabled, matching the check in
        /// SetSemanticValue. CloseRequested reflects any DialogResult other than None; Closed is
        /// true after OnFormClosed or disposal.
        /// </summary>
        public SimpleControlChildSemanticState ReadSemanticState()
        {
            return new SimpleControlChildSemanticState {
                AssetType = cmbLinkType.SelectedItem?.ToString() ?? string.Empty,
                AssetId = txtLinkID.Text ?? string.Empty,
                Status = optStatusClose.Checked ? "Closed" :
                    (optStatusOpen.Checked ? "Open" : (optStatusSetting.Checked ? "Setting" : string.Empty)),
                Setting = txtSetting.Text ?? string.Empty,
                ControlType = optTypeLow.Checked ? "Below" :
                    (optTypeHi.Checked ? "Above" :
                        (optTypeTime.Checked ? "Timer" : (optTypeClocktime.Checked ? "TimeOfDay" : string.Empty))),
                NodeId = txtNodeID.Text ?? string.Empty,
                Level = txtLevel.Text ?? string.Empty,
                Time = txtTime.Text ?? string.Empty,
                ClockTime = txtClocktime.Text ?? string.Empty,
                Statement = lblStatement.Text ?? string.Empty,
                AssetTypes = cmbLinkType.Items.Cast<object>().Select(item => item.ToString() ?? string.Empty).ToArray(),
                Statuses = optStatusSetting.Enabled
                    ? new[] { "Open", "Closed", "Setting" }
                    : new[] { "Open", "Closed" },
                ControlTypes = new[] { "Below", "Above", "Timer", "TimeOfDay" },
                LinkLocked = m_bLinkLock,
                SettingEnabled = optStatusSetting.Enabled,
                SettingVisible = txtSetting.Visible,
                NodeEnabled = txtNodeID.Enabled,
                LevelVisible = txtLevel.Visible,
                TimeVisible = txtTime.Visible,
                ClockTimeVisible = txtClocktime.Visible,
                Accepted = m_bOK,
                CloseRequested = DialogResult != DialogResult.None,
                Closed = _semanticClosed || IsDisposed
            };
        }

        /// <summary>
        /// Applies one field by id through the same controls a user would touch, so each write
        /// raises the usual handlers and rebuilds the statement.
        /// </summary>
        public void SetSemanticValue(string id, string value)
        {
            if (_semanticClosed || IsDisposed)
                throw new InvalidOperationException("The Simple Control child is closed.");
            // Null and multi-line values are rejected for every field; an empty string is accepted
            // and simply clears the box.
            if (value == null ||
                value.IndexOf('\r') >= 0 || value.IndexOf('\n') >= 0)
                throw SimpleControlSemanticDiagnostic.Value(
                    new InvalidOperationException("Simple Control form values must be single-line strings."),
                    "invalidValue",
                    "a single-line string without CR or LF; empty text is accepted",
                    value);
            switch (id)
            {
                case "assetType":
                    if (m_bLinkLock)
                        throw new InvalidOperationException(
                            "The native asset-scoped editor locks the controlled link.");
                    // Items.IndexOf compares by equality, so the value must match an item text
                    // exactly, e.g. "Valve" gives index 1.
                    int index = cmbLinkType.Items.IndexOf(value);
                    if (index < 0)
                        throw SimpleControlSemanticDiagnostic.Value(
                            new InvalidOperationException("Select an available native link type."),
                            "invalidValue",
                            "an exact value from current assetTypeOptions",
                            value);
                    cmbLinkType.SelectedIndex = index;
                    break;
                case "assetId":
                    if (m_bLinkLock)
                        throw new InvalidOperationException(
                            "The native asset-scoped editor locks the controlled link.");
                    txtLinkID.Text = value;
                    break;
                case "status":
                    if (value == "Open") optStatusOpen.Checked = true;
                    else if (value == "Closed") optStatusClose.Checked = true;
                    else if (value == "Setting" && optStatusSetting.Enabled) optStatusSetting.Checked = true;
                    else
                        throw SimpleControlSemanticDiagnostic.Value(
                            new InvalidOperationException("Select an available native status."),
                            "invalidValue",
                            "an exact value from current statusOptions",
                            value);
                    break;
                case "setting":
                    // Order-dependent: status must already be "Setting" before a setting value can
                    // be written.
                    if (!optStatusSetting.Checked || !optStatusSetting.Enabled)
                        throw new InvalidOperationException("Setting is not available for this native action.");
                    txtSetting.Text = value;
                    break;
                case "controlType":
                    if (value == "Below") optTypeLow.Checked = true;
                    else if (value == "Above") optTypeHi.Checked = true;
                    else if (value == "Timer") optTypeTime.Checked = true;
                    else if (value == "TimeOfDay") optTypeClocktime.Checked = true;
                    else
                        throw SimpleControlSemanticDiagnostic.Value(
                            new InvalidOperationException("Select an available native control type."),
                            "invalidValue",
                            "an exact value from current controlTypeOptions",
                            value);
                    break;
                case "nodeId":
                    // Controlled by SetControlTypeStatus, so controlType must be "Below" or
                    // "Above" first; level checks the same radios directly.
                    if (!txtNodeID.Enabled)
                        throw new InvalidOperationException("Node is not available for this native condition.");
                    txtNodeID.Text = value;
                    break;
                case "level":
                    if (!optTypeLow.Checked && !optTypeHi.Checked)
                        throw new InvalidOperationException("Level is not available for this native condition.");
                    txtLevel.Text = value;
                    break;
                case "time":
                    if (!optTypeTime.Checked)
                        throw new InvalidOperationException("Time is not available for this native condition.");
                    txtTime.Text = value;
                    break;
                case "clockTime":
                    if (!optTypeClocktime.Checked)
                        throw new InvalidOperationException("Clock time is not available for this native condition.");
                    txtClocktime.Text = value;
                    break;
                default:
                    throw new InvalidOperationException("Unsupported Simple Control field '" + id + "'.");
            }
        }

        /// <summary>
        /// Reuses the button handlers, so childAccept runs the same validation; when validation
        /// fails a warning is shown and the form stays open with m_bOK still false.
        /// </summary>
        public void InvokeSemanticCommand(string command)
        {
            if (_semanticClosed || IsDisposed)
                throw new InvalidOperationException("The Simple Control child is closed.");
            if (command == "childAccept")
                btnOK_Click(btnOK, EventArgs.Empty);
            else if (command == "childCancel")
                btnCancel_Click(btnCancel, EventArgs.Empty);
            else
                throw new InvalidOperationException("Unsupported Simple Control child command.");
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Set before the base call so handlers attached to FormClosed already see the form as
            // closed.
            _semanticClosed = true;
            base.OnFormClosed(e);
        }
    }
}
