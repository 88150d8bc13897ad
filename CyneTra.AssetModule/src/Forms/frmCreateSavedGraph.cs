#nullable disable
using CyneTra.Core.Info;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Asks for the name and comment under which a graph is saved. They are written to the
    /// GraphInfo given to Init on OK; the caller stores the graph, replacing one of the same name.
    /// </summary>
    public class frmCreateSavedGraph : frmCreateNewName
    {
        GraphInfo m_pGraphInfo = null;

        public frmCreateSavedGraph()
        {
            m_bAnalysisName = false;
            Text = "Save Graph";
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

        protected override bool Accept(string sName)
        {
            if (string.IsNullOrEmpty(sName))
            {
                MessageBox.Show("Please enter a name for the graph.", Text);
                return false;
            }

            m_pGraphInfo.Name = sName;
            m_pGraphInfo.Comment = txtComment.Text;
            return true;
        }
    }
}
