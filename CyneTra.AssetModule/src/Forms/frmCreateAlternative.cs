#nullable disable
using CyneTra.Core.Info;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Asks for the name of a new or cloned twin set (alternative) of one type, and, for a new
    /// one, whether it takes only the selected assets. The name is written to the
    /// AlternativeInfo given to InitAsync; m_bApplySelection holds the choice. While open, the
    /// Twin Sets window reads and drives it through ITwinSetsSemanticChild (kind "nameInput").
    /// frmCreateSelectionAlternative is this dialog for the sets of all types at once.
    /// </summary>
    public partial class frmCreateAlternative : Form, ITwinSetsSemanticChild
    {
        AlternativeInfo m_pAltInfo = null;
        protected string m_sMode = "create";
        protected string m_sTypeId = "";
        protected string m_sChildKind = "nameInput";
        public bool m_bApplySelection = false;
        public bool m_bOK = false;

        public frmCreateAlternative()
        {
            InitializeComponent();
        }

        /// <summary>
        /// bClone: the name is for a copy of an existing set, which takes no selection. The
        /// selection choice is offered only when the map has selected assets.
        /// </summary>
        public async Task<bool> InitAsync(bool bIsWater, AlternativeInfo pAltInfo, bool bClone)
        {
            if (pAltInfo == null)
                return false;
            m_pAltInfo = pAltInfo;
            m_pAltInfo.IsWater = bIsWater;
            m_bOK = false;
            m_sMode = bClone ? "clone" : "create";
            m_sTypeId = bIsWater ? ((WaterAlternativeType)pAltInfo.Type).ToString() : ((SewerAlternativeType)pAltInfo.Type).ToString();
            txtName.Text = pAltInfo.Name ?? "";
            Text = (bClone ? "Clone " : "New ") + pAltInfo.Caption;
            chkApplySelection.Checked = false;
            chkApplySelection.Enabled = !bClone && await AssetModule.HasSelectionAsync();
            return true;
        }

        /// <summary>Why the name can not be used; empty when it can.</summary>
        protected string ValidateName()
        {
            string sName = (txtName.Text ?? "").Trim();
            if (string.IsNullOrEmpty(sName))
                return "Please enter a name.";
            if (sName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return "The name contains an invalid symbol.";
            return "";
        }

        /// <summary>Writes the accepted name; the selection dialog keeps it in m_sID instead.</summary>
        protected virtual void Accept(string sName)
        {
            m_pAltInfo.Name = sName;
            m_bApplySelection = chkApplySelection.Enabled && chkApplySelection.Checked;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            string sMessage = ValidateName();
            if (!string.IsNullOrEmpty(sMessage))
            {
                MessageBox.Show(sMessage, Text);
                txtName.Focus();
                return;
            }
            Accept(txtName.Text.Trim());
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        public TwinSetsChildSemanticState ReadTwinSetsSemanticState()
        {
            string sMessage = ValidateName();
            return new TwinSetsChildSemanticState
            {
                ChildKind = m_sChildKind,
                Mode = m_sMode,
                TypeId = m_sTypeId,
                Name = txtName.Text ?? "",
                ApplySelection = chkApplySelection.Checked,
                ApplySelectionAvailable = chkApplySelection.Visible && chkApplySelection.Enabled,
                CanConfirm = string.IsNullOrEmpty(sMessage),
                CanCancel = true,
                ValidationMessage = sMessage
            };
        }

        public void SetTwinSetsSemanticValue(string elementId, object value)
        {
            switch (elementId)
            {
                case "name":
                    txtName.Text = value?.ToString() ?? "";
                    break;
                case "applySelection":
                    if (!chkApplySelection.Visible || !chkApplySelection.Enabled)
                        throw new InvalidOperationException("Apply to Selection is not available.");
                    chkApplySelection.Checked = value is bool b ? b : bool.Parse(value?.ToString() ?? "false");
                    break;
                default:
                    throw new InvalidOperationException("Unsupported Twin Sets element '" + elementId + "'.");
            }
        }

        public void InvokeTwinSetsSemanticCommand(string command)
        {
            switch (command)
            {
                case "confirm":
                    string sMessage = ValidateName();
                    if (!string.IsNullOrEmpty(sMessage)) throw new InvalidOperationException(sMessage);
                    okButton_Click(okButton, EventArgs.Empty);
                    break;
                case "cancel":
                case "close":
                    DialogResult = DialogResult.Cancel;
                    Close();
                    break;
                default:
                    throw new InvalidOperationException("Unsupported Twin Sets command '" + command + "'.");
            }
        }
    }
}
