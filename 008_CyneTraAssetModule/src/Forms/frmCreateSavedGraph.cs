#nullable disable
using CyneTra.Core.Info;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Asks for the name and comment under which a graph is saved. They are written to the
    /// GraphInfo given to Init on OK; the caller stores the graph, replacing one of the same name.
    /// </summary>
    public partial class frmCreateSavedGraph : Form
    {
        GraphInfo m_pGraphInfo = null;
        public bool m_bOK = false;

        public frmCreateSavedGraph()
        {
            InitializeComponent();
        }

        public bool Init(GraphInfo pGraphInfo)
        {
            if (pGraphInfo == null)
                return false;
            m_pGraphInfo = pGraphInfo;
            m_bOK = false;
            txtName.Text = pGraphInfo.Name ?? "";
            txtComment.Text = pGraphInfo.Comment ?? "";
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            string sName = (txtName.Text ?? "").Trim();
            if (string.IsNullOrEmpty(sName))
            {
                MessageBox.Show("Please enter a name for the graph.", Text);
                txtName.Focus();
                return;
            }

            m_pGraphInfo.Name = sName;
            m_pGraphInfo.Comment = txtComment.Text;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
