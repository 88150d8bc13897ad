#nullable disable
using CyneTra.Core.Info;
using System.IO;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Asks for the name and comment under which the current map selection is saved. The name
    /// becomes the saved selection's file name; the caller replaces a selection of that name.
    /// </summary>
    public class frmCreateSelection : frmCreateNewName
    {
        SelectionInfo m_pSelection = null;

        public frmCreateSelection()
        {
            m_bAnalysisName = false;
            Text = "Save Selection";
        }

        public bool Init(SelectionInfo pSelection)
        {
            if (pSelection == null)
                return false;
            m_pSelection = pSelection;
            m_bOK = false;
            txtName.Text = pSelection.Name ?? "";
            txtComment.Text = pSelection.Comment ?? "";
            return true;
        }

        protected override bool Accept(string sName)
        {
            if (string.IsNullOrEmpty(sName) || sName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show("Please enter a valid name.", Text);
                return false;
            }

            m_pSelection.Name = sName;
            m_pSelection.Comment = txtComment.Text;
            return true;
        }
    }
}
