#nullable disable
using CyneTra.Core.Info;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Asks for the name and comment of a new scenario, or of a copy of the scenario sCopyFrom.
    /// They are written to the ScenarioInfo on OK; the caller checks the name against the
    /// existing scenarios.
    /// </summary>
    public partial class frmCreateScenario : Form
    {
        ScenarioInfo m_pScenario = null;
        public bool m_bOK = false;

        public frmCreateScenario()
        {
            InitializeComponent();
        }

        public bool Init(ScenarioInfo pScenario, string sCopyFrom)
        {
            if (pScenario == null)
                return false;
            m_pScenario = pScenario;
            m_bOK = false;
            txtName.Text = pScenario.Name ?? "";
            txtComment.Text = pScenario.Comment ?? "";
            Text = string.IsNullOrEmpty(sCopyFrom) ? "New Scenario" : "Copy Scenario " + sCopyFrom;
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            string sName = (txtName.Text ?? "").Trim();
            if (string.IsNullOrEmpty(sName))
            {
                MessageBox.Show("Please enter a scenario name.", Text);
                txtName.Focus();
                return;
            }

            m_pScenario.Name = sName;
            m_pScenario.Comment = txtComment.Text;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
