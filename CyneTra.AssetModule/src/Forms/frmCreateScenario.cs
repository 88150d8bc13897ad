#nullable disable
using CyneTra.Core.Info;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Asks for the name and comment of a new scenario, or of a copy of the scenario sCopyFrom.
    /// They are written to the ScenarioInfo on OK; the caller checks the name against the
    /// existing scenarios.
    /// </summary>
    public class frmCreateScenario : frmCreateNewName
    {
        ScenarioInfo m_pScenario = null;

        public frmCreateScenario()
        {
            m_bAnalysisName = false;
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

        protected override bool Accept(string sName)
        {
            if (string.IsNullOrEmpty(sName))
            {
                MessageBox.Show("Please enter a scenario name.", Text);
                return false;
            }

            m_pScenario.Name = sName;
            m_pScenario.Comment = txtComment.Text;
            return true;
        }
    }
}
