#nullable disable
using CyneTra.Core.Info;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// A three-way confirmation with the caller's own texts for Yes, No and Cancel. The choice
    /// is written to m_pConfirmInfo.ConfirmResult; m_bOK is set once a choice is made.
    /// </summary>
    public partial class frmConfirmation : Form
    {
        public ConfirmationInfo m_pConfirmInfo = null;
        public bool m_bOK = false;

        public frmConfirmation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false without a message to ask.
        /// </summary>
        public bool Init(ConfirmationInfo pConfirmInfo)
        {
            if (pConfirmInfo == null || string.IsNullOrEmpty(pConfirmInfo.Message))
                return false;
            m_pConfirmInfo = pConfirmInfo;
            m_bOK = false;
            Text = string.IsNullOrEmpty(pConfirmInfo.Title) ? "Confirmation" : pConfirmInfo.Title;
            lblMessage.Text = pConfirmInfo.Message;
            btnYes.Text = string.IsNullOrEmpty(pConfirmInfo.YesText) ? "Yes" : pConfirmInfo.YesText;
            btnNo.Text = string.IsNullOrEmpty(pConfirmInfo.NoText) ? "No" : pConfirmInfo.NoText;
            btnCancel.Text = string.IsNullOrEmpty(pConfirmInfo.CancelText) ? "Cancel" : pConfirmInfo.CancelText;
            return true;
        }

        private void Choose(ConfirmResult nResult)
        {
            m_pConfirmInfo.ConfirmResult = nResult;
            m_bOK = true;
            DialogResult = nResult == ConfirmResult.Yes ? DialogResult.Yes : nResult == ConfirmResult.No ? DialogResult.No : DialogResult.Cancel;
            Close();
        }

        private void btnYes_Click(object sender, EventArgs e) => Choose(ConfirmResult.Yes);

        private void btnNo_Click(object sender, EventArgs e) => Choose(ConfirmResult.No);

        private void btnCancel_Click(object sender, EventArgs e) => Choose(ConfirmResult.Cancel);
    }
}
